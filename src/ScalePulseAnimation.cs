/*
 * Pulses a transform's local scale out to scale and back over time seconds, then sets finishEvent
 * as the current event and marks itself finished. Play restarts the coroutine. Stop, or releasing
 * the sequence, restores the scale captured when the pulse began.
 */
using System.Collections;
using UnityEngine;

public class ScalePulseAnimation : AnimationBase
{
	public Transform targetTransform;
	public Vector3 scale = Vector3.one;
	public float time;
	public string finishEvent = "apply";

	private bool _isFinished;
	private string _currentEvent;
	private bool _isPlaying;
	private Vector3 _originalScale;

	#region implemented abstract members of IAnimation

	public override string currentEvent
	{
		get
		{
			return _currentEvent;
		}
	}

	public override bool isFinished
	{
		get
		{
			return _isFinished;
		}
	}

	public override void Play()
	{
		_isFinished = false;
		_currentEvent = null;

		if (_isPlaying)
		{
			Stop();
		}

		StartCoroutine("Animate");
	}

	public override void Stop()
	{
		if (!_isPlaying)
		{
			return;
		}

		StopCoroutine("Animate");
		_isPlaying = false;
		targetTransform.localScale = _originalScale;
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Stop();
	}

	#endregion

	private IEnumerator Animate()
	{
		_isPlaying = true;
		_originalScale = targetTransform.localScale;

		// The first half eases from the original scale toward scale as t falls, and the second
		// half eases back. With time 1, each half lasts 0.5 s, and at t 0.25 in the first half the
		// lerp factor is 0.5. A time of 0 skips both loops and finishes at once.
		var t = time * 0.5f;

		while (t > 0.0f)
		{
			targetTransform.localScale = Vector3.Lerp(scale, _originalScale, t * 2 / time);
			yield return null;
			t -= Time.deltaTime;
		}

		t = time * 0.5f;

		while (t > 0.0f)
		{
			targetTransform.localScale = Vector3.Lerp(_originalScale, scale, t * 2 / time);
			yield return null;
			t -= Time.deltaTime;
		}

		targetTransform.localScale = _originalScale;
		_currentEvent = string.IsNullOrEmpty(finishEvent) ? null : finishEvent;
		_isFinished = true;
		_isPlaying = false;
	}
}
