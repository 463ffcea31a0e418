/*
 * Wraps another animation and runs it only when the subclass's ResolveCondition returns true; when
 * it is false the wrapper reports finished with no event and forwards nothing. _flags records what
 * has been set: bit 1 for the owner, bit 2 for the target, and 3 for both. Reaching 3 in a setter,
 * or any call to SetAnimationSequence or Play, forwards the recorded owner and target to the
 * wrapped animation and sets the value to 4. After that, each setter forwards its value directly.
 * The condition is evaluated at most once and cached for the object's lifetime.
 */
using UnityEngine;
using RalteNex;

public abstract class ConditionalAnimation : AnimationBase {
	public AnimationBase animationReference;

	bool _animationLoaded;
	AnimationBase _animation;
	bool? _condition;
	int _flags;

	protected ConditionalAnimation() {
	}

	/// <summary>
	/// Resolved through GetAnimation on first access and cached even if the result is null, because
	/// the separate loaded flag, not a null check, guards the lookup.
	/// </summary>
	public AnimationBase loadedAnimation {
		get {
			if (!_animationLoaded) {
				_animationLoaded = true;
				_animation = GetAnimation(animationReference);
			}
			return _animation;
		}
	}

	public bool condition {
		// The nullable field caches the first result, so ResolveCondition runs at most once
		// however often condition is read.
		get { return _condition ?? (_condition = ResolveCondition()).Value; }
	}

	protected abstract bool ResolveCondition();

	public override void SetOwner(CreatureStack stack) {
		base.SetOwner(stack);
		// Until forwarding has started, this only records that the owner is known.
		if (_flags != 4 && (_flags & 1) == 0) {
			_flags |= 1;
		}
		if (_flags == 4 && condition) {
			loadedAnimation.SetOwner(stack);
		}
		if (_flags == 3) {
			_flags = 4;
			if (condition) {
				loadedAnimation.SetOwner(owner);
				loadedAnimation.SetTarget(target);
			}
		}
	}

	public override void SetTarget(FieldTile tile) {
		base.SetTarget(tile);
		if (_flags != 4 && (_flags & 2) == 0) {
			_flags |= 2;
		}
		if (_flags == 4 && condition) {
			loadedAnimation.SetTarget(tile);
		}
		if (_flags == 3) {
			_flags = 4;
			if (condition) {
				loadedAnimation.SetOwner(owner);
				loadedAnimation.SetTarget(target);
			}
		}
	}

	public override void SetAnimationSequence(AnimationSequence animationSequence) {
		if (condition) {
			// Forwarding starts here even if only one of owner and target was set, so the wrapped
			// animation never joins a sequence without whatever context is already known.
			if (_flags != 4) {
				if ((_flags & 1) != 0) {
					loadedAnimation.SetOwner(owner);
				}
				if ((_flags & 2) != 0) {
					loadedAnimation.SetTarget(target);
				}
				_flags = 4;
			}
			loadedAnimation.SetAnimationSequence(animationSequence);
		}
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		if (condition) {
			loadedAnimation.ReleaseAnimationSequence(animationSequence);
		}
	}

	public override void Play() {
		if (condition) {
			if (_flags != 4) {
				if ((_flags & 1) != 0) {
					loadedAnimation.SetOwner(owner);
				}
				if ((_flags & 2) != 0) {
					loadedAnimation.SetTarget(target);
				}
				_flags = 4;
			}
			loadedAnimation.Play();
		}
	}

	public override void Stop() {
		if (condition) {
			loadedAnimation.Stop();
		}
	}

	public override string currentEvent {
		get { return condition ? loadedAnimation.currentEvent : null; }
	}

	public override bool isFinished {
		get { return !condition || loadedAnimation.isFinished; }
	}
}
