/*
 * Plays a hit effect on a health bar. The top sprite jumps to the new health while the middle
 * underlay shrinks from the old health to the new one. The effect fades in, animates the underlay,
 * fires FirstPhaseDone, then fades out. Configure must run before Play. Without an attached
 * AnimationSequence the object destroys itself when it finishes or is stopped.
 */
using UnityEngine;
using System.Collections;

public class CreatureHitAnimation : MonoBehaviour, IAnimation {
	public PPCroppedSprite top;
	public PPCroppedSprite middle;
	public PPCroppedSprite bottom;
	public Transform scaler;
	public PPOpacityController opacity;
	public System.Action FirstPhaseDone;
	bool _isFinished;
	AnimationSequence _animations;
	float _startCrop;
	float _stopCrop;
	bool _critical;

	void IAnimation.Stop() {
		_isFinished = true;
		StopAllCoroutines();
		if(_animations == null) {
			Destroy(gameObject);
		}
	}

	public bool isFinished { get { return _isFinished; } }
	public string currentEvent { get { return null; } }

	public void Configure(CreatureStack stack, float from, float to, bool critical) {
		Configure(stack, from, to, to, to, critical);
	}

	/// <summary>
	/// Crops count the pixels hidden from the right. For example, width 100, from 0.8 and to 0.5
	/// give a start of 20 and a stop of 50.
	/// </summary>
	public void Configure(CreatureStack stack, float from, float to, float from2, float to2, bool critical) {
		top.Start();
		middle.Start();
		bottom.Start();
		_startCrop = (1f - Mathf.Clamp01(from)) * top.width;
		_stopCrop = (1f - Mathf.Clamp01(to)) * top.width;
		_critical = critical;
		var pos = stack.transform.position;
		pos.z = 40f;
		transform.position = pos;
	}

	public void SetAnimationSequence(AnimationSequence animationSequence) {
		_animations = animationSequence;
	}

	public void SetOwner(CreatureStack stack) {
	}

	public void SetTarget(FieldTile tile) {
	}

	public void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		Destroy(gameObject);
	}

	public void Play() {
		StartCoroutine("Logic");
	}

	IEnumerator Logic() {
		const float UNDERLAY_SHOW_TIME = 0.2f;
		const float HEALTH_CHANGE_RATIO = 0.75f;
		// The phase length scales with the crop distance: in the example above, 30 * 0.75 / 100 =
		// 0.225 s.
		var firstPhase = Mathf.Abs(_startCrop - _stopCrop) * HEALTH_CHANGE_RATIO / top.width;
		var crop = Mathf.FloorToInt(_startCrop);
		var to = Mathf.FloorToInt(_stopCrop);
		top.crop.right = to;
		top.UpdateCrop();
		middle.crop.right = crop;
		// The left crop hides what the top sprite already covers, so the middle shows only the
		// lost band, here pixels 50 to 80.
		middle.crop.left = Mathf.FloorToInt(middle.width) - to;
		middle.UpdateCrop();
		var time = UNDERLAY_SHOW_TIME;
		while(true) {
			yield return null;
			time -= Time.deltaTime;
			if(time <= 0f) {
				opacity.opacity = 1f;
				break;
			}
			opacity.opacity = (UNDERLAY_SHOW_TIME - time) / UNDERLAY_SHOW_TIME;
		}
		time = 0f;
		while(true) {
			yield return null;
			time += Time.deltaTime;
			if(time >= firstPhase) {
				break;
			}
			crop = Mathf.FloorToInt(Mathf.Lerp(_startCrop, _stopCrop, time / firstPhase));
			middle.crop.right = crop;
			middle.UpdateCrop();
			if(_critical) {
				// The scale rises from 1 to 2 and back to 1 over the phase.
				var scale = 1f + 2f * Mathf.PingPong(time / firstPhase, 0.5f);
				scaler.localScale = new Vector3(scale, scale, 1f);
			}
		}
		middle.opacity = 0f;
		// The callback is cleared after it is invoked, so it fires at most once.
		if(FirstPhaseDone != null) {
			FirstPhaseDone.Invoke();
			FirstPhaseDone = null;
		}
		if(_critical) {
			scaler.localScale = Vector3.one;
		}
		time = UNDERLAY_SHOW_TIME;
		while(true) {
			yield return null;
			time -= Time.deltaTime;
			if(time <= 0f) {
				opacity.opacity = 0f;
				break;
			}
			opacity.opacity = time / UNDERLAY_SHOW_TIME;
		}
		_isFinished = true;
		if(_animations == null) {
			Destroy(gameObject);
		}
	}
}
