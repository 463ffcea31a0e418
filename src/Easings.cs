using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Easing curve chosen in the inspector; Easings.easings gives its function.
/// </summary>
public enum EasingType {
	Linear,
	EaseInOutQuad,
	EaseInOutCubic,
	EaseOutSine,
}

/// <summary>
/// Maps t in 0..1 to a value from start (at 0) to end (at 1) along an easing curve.
/// </summary>
public delegate float EasingFunc(float start, float end, float t);

/// <summary>
/// Easing curves over t in 0..1: each gives start at 0 and end at 1. Values of t outside 0..1 are
/// not clamped.
/// </summary>
public static class Easings {
	public static readonly Dictionary<EasingType, EasingFunc> easings = new Dictionary<EasingType, EasingFunc> {
		{ EasingType.Linear, linear },
		{ EasingType.EaseInOutQuad, easeInOutQuad },
		{ EasingType.EaseInOutCubic, easeInOutCubic },
		{ EasingType.EaseOutSine, easeOutSine },
	};

	/// <summary>
	/// Speeds up over the first half and slows down over the second, quadratically.
	/// </summary>
	public static float easeInOutQuad(float start, float end, float t) {
		float k;
		if (t < 0.5f) {
			k = 2f * t * t;
		} else {
			float u = 1f - t;
			k = 1f - 2f * u * u;
		}
		return start + (end - start) * k;
	}

	/// <summary>
	/// Speeds up over the first half and slows down over the second, cubically.
	/// </summary>
	public static float easeInOutCubic(float start, float end, float t) {
		float k;
		if (t < 0.5f) {
			k = 4f * t * t * t;
		} else {
			float u = 1f - t;
			k = 1f - 4f * u * u * u;
		}
		return start + (end - start) * k;
	}

	/// <summary>
	/// Starts fast and slows down along a quarter sine wave.
	/// </summary>
	public static float easeOutSine(float start, float end, float t) {
		return start + (end - start) * Mathf.Sin(t * Mathf.PI * 0.5f);
	}

	static float linear(float start, float end, float t) {
		return start + (end - start) * t;
	}
}
