/*
 * Forwards every animation call to an inner animation and places that animation on the target
 * tile, optionally mirroring it to face the owner or the target creature. Position comes from the
 * creature on the tile, or from the tile itself with a field-derived z, and is raised by the
 * creature's height when location is Top. The unflipped local scale is captured once and reused,
 * so repeated flips never compound.
 */
using UnityEngine;

public class CreatureStackAnimation : AnimationBase {
	public CreatureStackAnimationLocation location;
	public CreatureStackAnimationOrientation orientation;
	public bool preserveZ;
	public float zOffset;

	public AnimationBase animation;

	AnimationBase _loadedAnimation;
	Vector3 _loadedAnimationScale;

	/// <summary>
	/// Unlike the caching in ConditionalAnimation, a null result is not cached, so GetAnimation is
	/// tried again on every access until it returns an animation.
	/// </summary>
	public AnimationBase loadedAnimation {
		get {
			if (_loadedAnimation == null) {
				_loadedAnimation = GetAnimation(animation);
			}
			return _loadedAnimation;
		}
	}

	public override string currentEvent {
		get { return loadedAnimation.currentEvent; }
	}

	public override bool isFinished {
		get { return loadedAnimation.isFinished; }
	}

	public override void Play() {
		loadedAnimation.Play();
	}

	public override void Stop() {
		loadedAnimation.Stop();
	}

	public override void SetAnimationSequence(AnimationSequence animationSequence) {
		loadedAnimation.SetAnimationSequence(animationSequence);
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		loadedAnimation.ReleaseAnimationSequence(animationSequence);
	}

	public override void SetOwner(CreatureStack stack) {
		loadedAnimation.SetOwner(stack);
		if (orientation == CreatureStackAnimationOrientation.AsOwner && stack) {
			Transform t = loadedAnimation.transform;
			// A zero vector means the original scale has not been captured yet.
			if (_loadedAnimationScale == Vector3.zero) {
				_loadedAnimationScale = t.localScale;
			}
			Vector3 s = _loadedAnimationScale;
			// Under AsOwner the inner animation is mirrored when the owner creature looks left.
			if (stack.creature.isLookingLeft) {
				s.x = -s.x;
			}
			t.localScale = s;
		}
	}

	public override void SetTarget(FieldTile tile) {
		loadedAnimation.SetTarget(tile);
		Transform t = loadedAnimation.transform;
		// Assumes a non-null tile. An empty tile uses its own position with z from the field,
		// while an occupied tile uses the creature's position as it is.
		Vector3 p = tile.creature ? tile.creature.creature.transform.position : tile.transform.position;
		if (!tile.creature) {
			p.z = tile.field.GetZForY(p.y);
		}
		// With a creature at y = 2 and visualHeight 1.5, the animation sits at y = 3.5.
		if (location == CreatureStackAnimationLocation.Top && tile.creature != null) {
			p.y += tile.creature.creature.visualHeight;
		}
		if (preserveZ) {
			p.z = t.position.z;
		}
		else {
			p.z += zOffset;
		}
		t.position = p;
		if (orientation == CreatureStackAnimationOrientation.AsTarget && tile && tile.creature) {
			if (_loadedAnimationScale == Vector3.zero) {
				_loadedAnimationScale = t.localScale;
			}
			Vector3 s = _loadedAnimationScale;
			// Under AsTarget the mirroring is the reverse of AsOwner: the inner animation flips
			// when the target creature is not looking left.
			if (!tile.creature.creature.isLookingLeft) {
				s.x = -s.x;
			}
			t.localScale = s;
		}
	}
}
