// Stand-in for the 2D framework's helpers: list utilities and geometry (computed for real), debug
// labels and gizmos (drawn nowhere), and the inspector attributes (no editor here).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PPUtilities
{
	/// <summary>
	/// In a list sorted by getter: the first index whose key compares equal to value, else the
	/// complement (~) of the index where value would go.
	/// </summary>
	public static int BinarySearchFirst<T>(IList<T> list, int value, Func<T, int> getter, Func<int, int, int> compare)
	{
		int lo = 0, hi = list == null ? 0 : list.Count;
		while (lo < hi) {
			int mid = lo + (hi - lo) / 2;
			if (compare(getter(list[mid]), value) < 0) {
				lo = mid + 1;
			} else {
				hi = mid;
			}
		}
		if (list != null && lo < list.Count && compare(getter(list[lo]), value) == 0) {
			return lo;
		}
		return ~lo;
	}

	/// <summary>A stable in-place sort.</summary>
	public static void BubbleSort<T>(IList<T> list, Comparison<T> comparison)
	{
		if (list == null) {
			return;
		}
		for (int n = list.Count; n > 1; --n) {
			bool swapped = false;
			for (int i = 1; i < n; ++i) {
				if (comparison(list[i - 1], list[i]) > 0) {
					T tmp = list[i - 1];
					list[i - 1] = list[i];
					list[i] = tmp;
					swapped = true;
				}
			}
			if (!swapped) {
				break;
			}
		}
	}

	/// <summary>a to b by t (clamped to 0..1), rounded.</summary>
	public static int LerpInt(int a, int b, float t)
	{
		return Mathf.RoundToInt(a + (b - a) * Mathf.Clamp01(t));
	}
}

public static class PPGeometry
{
	/// <summary>
	/// Where a ray meets a rect's edge: from inside, the distance to where it leaves; from outside,
	/// to where it enters. False when it misses.
	/// </summary>
	public static bool IntersectRayRect2D(Vector3 origin, Vector3 direction, Rect rect, out float distance)
	{
		distance = 0f;
		float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
		if (!Slab(origin.x, direction.x, rect.xMin, rect.xMax, ref tMin, ref tMax)
			|| !Slab(origin.y, direction.y, rect.yMin, rect.yMax, ref tMin, ref tMax)) {
			return false;
		}
		if (tMax < 0f || tMin > tMax) {
			return false;
		}
		distance = tMin >= 0f ? tMin : tMax;
		return true;
	}

	static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
	{
		if (Mathf.Abs(d) < 1e-8f) {
			return o >= min && o <= max;
		}
		float t1 = (min - o) / d, t2 = (max - o) / d;
		if (t1 > t2) {
			float tmp = t1;
			t1 = t2;
			t2 = tmp;
		}
		tMin = Mathf.Max(tMin, t1);
		tMax = Mathf.Min(tMax, t2);
		return true;
	}
}

/// <summary>Debug labels over objects; kept, drawn nowhere.</summary>
public static class PPDebug
{
	static readonly List<KeyValuePair<Transform, string>> _labels = new List<KeyValuePair<Transform, string>>();

	public static void AppendLabel(string text, Transform target, Color color)
	{
		_labels.Add(new KeyValuePair<Transform, string>(target, text));
		if (_labels.Count > 1000) {
			_labels.RemoveAt(0);
		}
	}

	public static void ClearLabels()
	{
		_labels.Clear();
	}
}

/// <summary>Editor gizmos; drawn nowhere.</summary>
public static class PPGizmos
{
	public static void DrawCircle(float radius, Vector2 offset, Vector2 scale)
	{
	}

	public static void DrawRect(Rect rect, Vector2 offset, Vector2 scale)
	{
	}
}

/// <summary>Marks a string field as a sprite name (of the bundle in the named field).</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class PPSpritePropertyAttribute : Attribute
{
	public PPSpritePropertyAttribute()
	{
	}

	public PPSpritePropertyAttribute(string bundleField)
	{
	}
}

/// <summary>Marks a string field as a sound alias.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class PPSoundAliasAttribute : Attribute
{
}

/// <summary>Marks a string field as a multi-line text.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class PPTextAreaAttribute : Attribute
{
}

/// <summary>Marks an object field that must hold an instance of the type.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class InstanceOfAttribute : Attribute
{
	public InstanceOfAttribute(Type t)
	{
	}
}
