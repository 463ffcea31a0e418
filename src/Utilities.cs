/*
 * Shared helpers for a six-direction grid, quadratic Bezier curves, hex colour parsing, text
 * setting and small extensions. UtilityMap and UtilityTile provide reusable per-cell scratch
 * storage with a queue for breadth-first passes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;
using Random = System.Random;
using Object = UnityEngine.Object;

public static class Utilities {
  public const int DirectionCount = 6;
  /// <summary>
  /// Indices i and i + DirectionInvert (mod DirectionCount) are opposite directions in the table
  /// below, e.g. 1 (1,1) and 4 (-1,-1).
  /// </summary>
  public const int DirectionInvert = DirectionCount / 2;
  public static readonly object DummyValue = new object();

  public static readonly IntVector2[] Directions = {
    new IntVector2(1, 0), 
    new IntVector2(1, 1), 
    new IntVector2(0, 1), 
    new IntVector2(-1, 0), 
    new IntVector2(-1, -1), 
    new IntVector2(0, -1)
  };
  public static readonly Queue<IntVector2> BreadthQueue = new Queue<IntVector2>();
  
  /// <summary>
  /// Returns false both when the key is absent and when it maps to false.
  /// </summary>
  public static bool True<T>(this Dictionary<T, bool> dic, T key) {
    bool value;
    return dic.TryGetValue(key, out value) && value;
  }
  
  /// <summary>
  /// Returns the length of v and gives its direction in normalized; a zero vector gives a zero
  /// direction.
  /// </summary>
  public static float Normalize(Vector2 v, out Vector2 normalized) {
    var length = v.magnitude;
    normalized = length > float.Epsilon ? v / length : Vector2.zero;
    return length;
  }
  
  public static Vector2 Bezier(float t, Vector2 p0, Vector2 p1, Vector2 p2) {
    var d = 1.0f - t;
    return d * d * p0 + 2.0f * d * t * p1 + t * t * p2;
  }
  
  /// <summary>
  /// z is interpolated linearly from p0.z to p2.z, ignoring p1.z; only x and y follow the quadratic
  /// curve.
  /// </summary>
  public static Vector3 Bezier(float t, Vector3 p0, Vector3 p1, Vector3 p2) {
    var d = 1.0f - t;
    return new Vector3(
      d * d * p0.x + 2.0f * d * t * p1.x + t * t * p2.x,
      d * d * p0.y + 2.0f * d * t * p1.y + t * t * p2.y,
      d *     p0.z +        t * p2.z);
  }
  
  /// <summary>
  /// At t 0 this is 2(p1 - p0), and at t 1 it is 2(p2 - p1).
  /// </summary>
  public static Vector2 BezierDerivative(float t, Vector2 p0, Vector2 p1, Vector2 p2) {
    var d = 1.0f - t;
    return 2.0f * (d * (p1 - p0) + t * (p2 - p1));
  }
  
  /// <summary>
  /// The z of the result is zero; x and y are the quadratic derivative.
  /// </summary>
  public static Vector3 BezierDerivative(float t, Vector3 p0, Vector3 p1, Vector3 p2) {
    var d = 1.0f - t;
    return 2.0f * new Vector3(
      d * (p1.x - p0.x) + t * (p2.x - p1.x),
      d * (p1.y - p0.y) + t * (p2.y - p1.y),
      0f);
  }

  /// <summary>
  /// Returns true and increments counter while deltaTime exceeds 0.04 s (under 25 fps) and fewer
  /// than five such frames were counted, so a caller keeping counter waits at most five slow
  /// frames.
  /// </summary>
  public static bool WaitFps(ref int counter) {
    if (counter < 5 && Time.deltaTime > 0.04f) {
      ++counter;
      return true;
    }
    return false;
  }

  public static Color32 Color32FromHex(string hex) {
    if (string.IsNullOrEmpty(hex))
      return Color.black;
    var pos = 0;
    var len = hex.Length;
    // A leading # is skipped; any length other than 6 or 8 after it gives black.
    if (hex[0] == '#') {
      ++pos;
      --len;
    }
    switch (len) {
    case 6:
    case 8:
      {
        // Two digits per channel, high digit first: "#FF8000" gives r 255, g 128, b 0, a 255.
        var r = (byte)(HexValue(hex[pos + 1]) + 16 * HexValue(hex[pos + 0]));
        var g = (byte)(HexValue(hex[pos + 3]) + 16 * HexValue(hex[pos + 2]));
        var b = (byte)(HexValue(hex[pos + 5]) + 16 * HexValue(hex[pos + 4]));
        var a = (byte)255;
        if (len == 8)
          a = (byte)(HexValue(hex[pos + 7]) + 16 * HexValue(hex[pos + 6]));
        return new Color32(r, g, b, a);
      }
    }
    return Color.black;
  }

  /// <summary>
  /// Characters that are not hex digits count as 0 instead of failing.
  /// </summary>
  private static int HexValue(char c) {
    if (c >= '0' && c <= '9')
      return c - '0';
    if (c >= 'A' && c <= 'F')
      return 10 + c - 'A';
    if (c >= 'a' && c <= 'f')
      return 10 + c - 'a';
    return 0;
  }

  public static void SetText(this TextMesh textMesh, string value) {
    if (!textMesh)
      return;
    // A PPTextMesh on the same object takes the text instead of the TextMesh; null becomes an
    // empty string either way.
    var ppText = textMesh.GetComponent<PPTextMesh>();
    if (ppText)
      ppText.text = value ?? string.Empty;
    else
      textMesh.text = value ?? string.Empty;
  }
  
  /// <summary>
  /// 0.IfZero(5) gives 5, and 3.IfZero(5) gives 3.
  /// </summary>
  public static int IfZero(this int value, int value2) {
    return value == 0 ? value2 : value;
  }
}

/// <summary>
/// Clear needs the constructor to have run, because a default value holds a null map and a null
/// queue.
/// </summary>
public struct UtilityMap {
  public UtilityTile[,] map;
  public Queue<IntVector2> queue;

  public UtilityMap(int width, int height) {
    map = new UtilityTile[width, height];
    queue = new Queue<IntVector2>();
  }
  /// <summary>
  /// Empties the queue and resets every tile to marked false, flags 0 and value 0.
  /// </summary>
  public void Clear() {
    queue.Clear();
    Array.Clear(map, 0, map.Length);
  }
}

public struct UtilityTile {
  public bool marked;
  public uint flags;
  public int value;

  public bool GetFlag(byte position) {
    // GetFlag(3) tests the bit of value 8; SetFlag(3, true) on flags 0 gives 8.
    return (flags & (1 << position)) != 0;
  }
  public void SetFlag(byte position, bool value) {
    if (value)
      flags |= 1u << position;
    else
      flags &= ~(1u << position);
  }
}
