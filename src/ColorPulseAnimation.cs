/*
 * Pulses a sprite's color toward pulseColor and back over the given time, then restores the
 * original color and reports the finish event. The Animate coroutine does the work in two halves,
 * and Stop restores the color if it is interrupted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RalteNex;

public class ColorPulseAnimation : AnimationBase {
	public Color pulseColor = Color.white;
	public PPSprite sprite;
	public string finishEvent = "apply";
	/// <summary>
	/// Total pulse length in seconds; each half of the pulse takes time / 2.
	/// </summary>
	public float time;

	bool _isFinished;
	string _currentEvent;
	bool _isPlaying;
	Color _originalColor;

	public override string currentEvent {
		get { return _currentEvent; }
	}

	public override bool isFinished {
		get { return _isFinished; }
	}

	public override void Play() {
		_isFinished = false;
		_currentEvent = null;

		// Restarting while the coroutine is running first stops it and restores the color, so the
		// next run captures the true original rather than a mid-pulse tint.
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
		sprite.color = _originalColor;
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		Stop();
	}

	IEnumerator Animate() {
		_isPlaying = true;
		_originalColor = sprite.color;
		HSBColor from = HSBColor.FromColor(_originalColor);
		HSBColor to = HSBColor.FromColor(pulseColor);
		// In the first half the factor t * 2 / time falls from 1 to 0, so the color moves from the
		// original to the pulse color. With time = 1, after 0.25 s the factor is 0.5, halfway. The
		// second half runs the same factor over the swapped pair, moving back toward the original.
		float t = time * 0.5f;
		while (t > 0f) {
			sprite.color = HSBColor.Lerp(to, from, t * 2.0f / time).ToColor();
			yield return null;
			t -= Time.deltaTime;
		}
		t = time * 0.5f;
		while (t > 0f) {
			sprite.color = HSBColor.Lerp(from, to, t * 2.0f / time).ToColor();
			yield return null;
			t -= Time.deltaTime;
		}
		sprite.color = _originalColor;
		_currentEvent = string.IsNullOrEmpty(finishEvent) ? null : finishEvent;
		_isFinished = true;
		_isPlaying = false;
	}
}
