/*
 * Rocks a transform around its z axis times times, each shake lasting timePerShake seconds, then
 * restores the rotation, sets finishEvent as the current event and marks itself finished. Stop, or
 * releasing the sequence, stops the coroutine and restores the rotation captured at start.
 */
using System.Collections;
using UnityEngine;

public class ShakeAnimation : AnimationBase
{
	public Transform targetTransform;
	public float angle;
	public int times;
	public float timePerShake;
	public string finishEvent = "apply";

	private bool _isFinished;
	private string _currentEvent;
	private bool _isPlaying;
	private Quaternion _originalRotation;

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
		targetTransform.rotation = _originalRotation;
	}
	
	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Stop();
	}

	#endregion

	private IEnumerator Animate()
	{
		_isPlaying = true;
		_originalRotation = targetTransform.rotation;

		// PingPong over period, divided by halfPeriod and minus 1, swings between -1 and 1. With
		// the halfPeriod offset, each shake starts at 0, reaches +angle at a quarter, 0 at half
		// and -angle at three quarters; for example, with timePerShake 0.4, t 0.1 gives +angle.
		float period = timePerShake * 0.5f;
		float halfPeriod = timePerShake * 0.25f;

		for (var i = 0; i < times; ++i)
		{
			for (var t = 0.0f; t < timePerShake; t += Time.deltaTime)
			{
				var curAngle = angle * ((Mathf.PingPong(t + halfPeriod, period) / halfPeriod) - 1);
				targetTransform.rotation = Quaternion.AngleAxis(curAngle, Vector3.forward) * _originalRotation;
				yield return null;
			}
		}

		targetTransform.rotation = _originalRotation;
		_currentEvent = string.IsNullOrEmpty(finishEvent) ? null : finishEvent;
		_isFinished = true;
		_isPlaying = false;
	}
}
