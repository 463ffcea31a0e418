/*
 * Moves the owner creature from its own position to the target tile, timed to the creature's
 * current sprite animation. The duration is the number of frames left until the last frame, or
 * until the frame of the event named syncSpeedEvent, times the sprite's time per frame, and the
 * easing curve shapes the motion. A retained sprite cookie keeps the move reported as unfinished,
 * and the move stops early if that cookie finishes.
 */
using UnityEngine;
using System.Collections;
using RalteNex;

public class CreatureMoveAnimation : AnimationBase {
	public string syncSpeedEvent;
	public EasingType easing;

	PPSpriteAnimationCookie _cookie;
	IEnumerator _coroutine;

	public override bool isFinished {
		// True as soon as the coroutine releases the cookie, including when there was nothing to
		// move.
		get { return _cookie == null || _cookie.isFinished; }
	}

	public override string currentEvent {
		get { return null; }
	}

	public override void Play() {
		// Stopping first releases any cookie held from an earlier run before a new one is
		// retained.
		Stop();
		StartCoroutine(_coroutine = MoveCoroutine());
	}

	public override void Stop() {
		if (_coroutine != null) {
			StopCoroutine(_coroutine);
			_coroutine = null;
		}
		if (_cookie != null) {
			_cookie.Release();
			_cookie = null;
		}
	}

	public override void SetOwner(CreatureStack stack) {
		owner = stack;
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		Stop();
	}

	IEnumerator MoveCoroutine() {
		PPSprite sprite = owner.creature.sprite;
		_cookie = sprite.GetCookie().Retain();
		if (!_cookie.isFinished) {
			PPSpriteAnimation animation = sprite.currentAnimation;
			if (animation != null) {
				int endFrame = animation.frameCount - 1;
				if (!string.IsNullOrEmpty(syncSpeedEvent)) {
					PPSpriteAnimationEventInfo[] events = animation.events;
					if (events != null && events.Length > 0) {
						for (int i = 0; i < events.Length; ++i) {
							if (events[i].name == syncSpeedEvent) {
								endFrame = events[i].frame;
								break;
							}
						}
					}
				}
				// For example, with the sync event at frame 10, current frame 4 and 0.05 s per
				// frame, the move lasts 6 × 0.05 = 0.3 s. If the sprite is already at or past that
				// frame, nothing moves.
				int frameCount = endFrame - sprite.currentFrame;
				if (frameCount > 0) {
					float animationTime = frameCount * sprite.GetTimePerFrame();
					// Only x and y are interpolated; p keeps the owner's starting z during the
					// move.
					Vector2 start = owner.transform.position;
					Vector2 end = target.transform.position;
					float time = 0.0f;
					Transform tr = owner.transform;
					Vector3 p = tr.position;
					Creature c = owner.creature;
					Field f = BattleScene.current.field;
					EasingFunc e = Easings.easings[easing];
					while (time < animationTime && !_cookie.isFinished) {
						float t = e(0.0f, 1.0f, time / animationTime);
						p.x = Mathf.Lerp(start.x, end.x, t);
						p.y = Mathf.Lerp(start.y, end.y, t);
						tr.position = p;
						yield return null;
						time += Time.deltaTime;
					}
					// Snaps to the exact end point, including when the cookie finished early, and
					// then sets the creature's depth from the field for its new y.
					p.x = end.x;
					p.y = end.y;
					tr.position = p;
					c.SetZ(f.GetZForY(p.y));
				}
			}
		}
		_cookie.Release();
		_cookie = null;
		_coroutine = null;
	}
}
