using System;
using UnityEngine;

/// <summary>
/// Marks a string field that names a coroutine of the world map's WorldMapScript; the coroutine
/// is started by name and receives an object of the given type (the event, or the shop item, that
/// owns the field).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class WorldMapEventAttribute : PropertyAttribute {
	public WorldMapEventAttribute(Type type) {
	}
}
