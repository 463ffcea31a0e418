/*
 * Fades an IPPOpaque component's opacity from its current value to targetOpacity over the given
 * time, then reports finishEvent. Stop halts the fade and leaves the opacity where it was.
 */
using UnityEngine;
using System.Collections;
using RalteNex;

public class OpacityAnimation : AnimationBase {
	[InstanceOf(typeof(IPPOpaque))]
	public Component opaque;
	public float targetOpacity = 1.0f;
	public string finishEvent = "apply";
	public float time;

	bool _isFinished;
	string _currentEvent;
	bool _isPlaying;

	public override string currentEvent {
		get { return _currentEvent; }
	}

	public override bool isFinished {
		get { return _isFinished; }
	}

	public override void Play() {
		_isFinished = false;
		_currentEvent = null;

		if (_isPlaying) {
			Stop();
		}
		StartCoroutine("Animate");
	}

	public override void Stop() {
		if (!_isPlaying) {
			return;
		}
		StopCoroutine("Animate");
		_isPlaying = false;
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		Stop();
	}

	IEnumerator Animate() {
		IPPOpaque opaque = this.opaque as IPPOpaque;
		// If the component does not implement IPPOpaque, the animation finishes at once with its
		// event.
		if (opaque == null) {
			_currentEvent = string.IsNullOrEmpty(finishEvent) ? null : finishEvent;
			_isFinished = true;
			yield break;
		}
		_isPlaying = true;
		float originalOpacity = opaque.opacity;
		// The factor t / time falls from 1 toward 0, moving from the original opacity to the
		// target; with time 0.5, after 0.25 s the opacity is halfway. With time at zero or below
		// the loop is skipped and the target is set directly.
		for (float t = time ; t > 0.0f ; t -= Time.deltaTime) {
			opaque.opacity = Mathf.Lerp(targetOpacity, originalOpacity, t / time);
			yield return null;
		}
		opaque.opacity = targetOpacity;
		_currentEvent = string.IsNullOrEmpty(finishEvent) ? null : finishEvent;
		_isFinished = true;
		_isPlaying = false;
	}
}
