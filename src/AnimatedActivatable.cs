/*
 * Runs a field object's reaction when a creature activates it. BeforeActivate can cancel the
 * reaction, and the object may detach from its tile. The optional animation then plays, and every
 * ActivatableApplicator on the same GameObject applies its effect once: at the named animation
 * event, or when the animation finishes, or at once if there is no animation. With
 * destroyOnActivate the object leaves its tile before animating and its GameObject is destroyed
 * afterwards. AfterActivate always runs last.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Активируемый элемент поля, аниммируемый <see cref="AnimationBase"/>.
/// </summary>
public class AnimatedActivatable : Activatable
{
	public AnimationBase animation;
	public string animationEvent;
	public AnimatedActivatablePassability passability = AnimatedActivatablePassability.Full;
	public bool showTarget = true;
	public bool destroyOnActivate = true;

	/// <summary>
	/// Filled lazily by the first Apply call, then cleared before destruction so the component
	/// references are dropped.
	/// </summary>
	ActivatableApplicator[] _applicators;

	/// <inheritdoc />
	public override bool isPassable {
		get { return passability != AnimatedActivatablePassability.None; }
	}

	/// <inheritdoc />
	protected override bool canBePassedThrough {
		get { return passability == AnimatedActivatablePassability.Full || passability == AnimatedActivatablePassability.Partial; }
	}

	/// <inheritdoc />
	public override bool markAsTarget {
		get { return showTarget; }
	}

	/// <summary>
	/// Вызывается перед активацией, после анимации.
	/// </summary>
	/// <returns>Если вернуло <em>false</em> - активация объекта отменяется.</returns>
	/// <param name="activator">Создание, вызвавшее активацию.</param>
	public virtual bool BeforeActivate(CreatureStack activator)
	{
		return true;
	}

	/// <summary>
	/// Вызывается после активации объекта.
	/// </summary>
	/// <param name="activator">Создание, вызвавшее активацию.</param>
	public virtual void AfterActivate(CreatureStack activator)
	{
	}

	/// <inheritdoc />
	public override IEnumerator Activate(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (!BeforeActivate(activator)) {
			yield break;
		}
		if (destroyOnActivate) {
			tile.DetachPlaceable(this);
		}
		var activated = false;
		var ani = AnimationBase.GetAnimation(animation);
		if (ani) {
			animationSequence.Play(ani, activator, activator.tile);
			if (String.IsNullOrEmpty(animationEvent)) {
				do {
					yield return null;
				} while (!ani.isFinished);
			} else {
				do {
					// The activated flag stops the applicators from running twice if the event
					// stays current over several frames.
					if (!activated && ani.currentEvent == animationEvent) {
						activated = true;
						Apply(animationSequence, activator);
					}
					yield return null;
				} while (!ani.isFinished);
			}
		}
		// Covers three cases: no animation, no event name, or an event that never came up before
		// the animation ended.
		if (!activated) {
			activated = true;
			Apply(animationSequence, activator);
		}
		if (destroyOnActivate) {
			if (_applicators != null) {
				Array.Clear(_applicators, 0, _applicators.Length);
				_applicators = null;
			}
			Destroy(gameObject);
		}
		AfterActivate(activator);
	}

	void Apply(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (_applicators == null) {
			_applicators = GetComponents<ActivatableApplicator>();
		}
		for (var a = 0; a < _applicators.Length; a++) {
			_applicators[a].Apply(this, animationSequence, activator);
		}
	}
}
