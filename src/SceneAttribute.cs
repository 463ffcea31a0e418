using System;
using UnityEngine;

/// <summary>
/// Marks a string field that holds a scene name as given to Loader.LoadLevel (without the book
/// prefix, e.g. "mission1").
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class SceneAttribute : PropertyAttribute {
}
