/*
 * Heals the creature that activated an animated field object by a fixed amount in the configured
 * healing mode.
 */
using UnityEngine;

/// <summary>
/// Исцеляющее воздействие.
/// </summary>
public class HealingApplicator : ActivatableApplicator
{
	public CreatureStackHealing healingMode;
	public int value;

	public override void Apply(AnimatedActivatable activatable, AnimationSequence animationSequence, CreatureStack activator)
	{
		activator.TakeHealing(null, null, value, healingMode, animationSequence);
	}
}
