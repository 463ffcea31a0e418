/*
 * Marks a string field as a creature animation name for the editor, optionally with a related
 * property name.
 */
using UnityEngine;

public sealed class CreatureAnimationAttribute : PropertyAttribute
{
	public readonly string property;

	public CreatureAnimationAttribute()
	{
	}

	public CreatureAnimationAttribute(string property)
	{
		this.property = property;
	}
}
