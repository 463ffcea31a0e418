/*
 * Plays a named clip on a sprite and reports finishing and events through a pooled SpriteAnimation
 * taken at that moment. On Stop or destroy it can switch to a stop clip before returning that
 * object.
 */
using UnityEngine;

public class SimpleSpriteAnimation : AnimationBase
{
	public PPSprite sprite;
	[PPSpriteProperty("@sprite")]
	public string animationName;
	public bool changeAnimationOnStop;
	[PPSpriteProperty("@sprite")]
	public string stopAnimationName;

	private SpriteAnimation _cookie;

	#region implemented abstract members of IAnimation

	public override bool isFinished { get { return _cookie == null || _cookie.isFinished; } }
	public override string currentEvent { get { return _cookie == null ? null : _cookie.currentEvent; } }

	public override void Play()
	{
		// If the sprite does not accept the clip, no cookie is taken and isFinished reports true
		// at once.
		if (!sprite.Play(animationName))
		{
			return;
		}

		_cookie = SpriteAnimation.Acquire(sprite);
	}

	public override void Stop()
	{
		if (_cookie != null)
		{
			// The stop clip is started before the cookie is released.
			if (changeAnimationOnStop)
			{
				sprite.Play(stopAnimationName);
			}

			_cookie.Release();
			_cookie = null;
		}
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Stop();
	}

	#endregion

	/// <summary>
	/// The same cleanup as Stop, so a clip destroyed mid-play still returns its pooled object.
	/// </summary>
	void OnDestroy()
	{
		if (_cookie != null)
		{
			if (changeAnimationOnStop)
			{
				sprite.Play(stopAnimationName);
			}

			_cookie.Release();
			_cookie = null;
		}
	}
}
