using System;
using UnityEngine;

/// <summary>
/// Marks a string field that names a coroutine of the world map's WorldMapScript; the coroutine
/// is started by name and receives an object of <see cref="eventType"/> (the event, or the shop
/// item, that owns the field).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class WorldMapEventAttribute : PropertyAttribute {
	public WorldMapEventAttribute(Type type) {
		this.eventType = type;
	}

	/// <summary>The type of the argument the named coroutine takes.</summary>
	public Type eventType { get; private set; }
}
