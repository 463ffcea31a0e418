/*
 * Plays a looping charged animation while the action is at most one turn from coming off cooldown,
 * re-checking after initialization, at each new turn and after each use.
 */
using UnityEngine;
using RalteNex;

public class ActionRangedChargeAnimated : ActionRanged
{
	public AnimationBase chargedAnimation;
	
	private AnimationBase _animation;

	public override void Initialize()
	{
		base.Initialize();
		Animate();
	}

	public override void NewTurn()
	{
		base.NewTurn();
		Animate();
	}
	
	public override bool Consume()
	{
		bool result = base.Consume();
		Animate();
		return result;
	}
	
	private void Animate()
	{
		// The null check keeps a single animation instance; once the cooldown rises above 1 again,
		// it is stopped and released.
		if (cooldownTurnsLeft <= 1)
		{
			if (_animation == null)
			{
				_animation = AnimationBase.GetAnimation(chargedAnimation);
				if (_animation != null)
					_animation.Play();
			}
		}
		else if (_animation != null)
		{
			_animation.Stop();
			_animation.Release();
			_animation = null;
		}
	}
}
