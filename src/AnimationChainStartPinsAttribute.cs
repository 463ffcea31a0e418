using UnityEngine;

/// <summary>
/// Marks the field of an AnimationChain that lists the animations it starts with, so that the
/// editor draws them as the chain's start pins.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public sealed class AnimationChainStartPinsAttribute : PropertyAttribute
{
}
