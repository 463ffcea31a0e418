/*
 * Targeted action that deals its damage at full factor to the creature on the target tile and
 * applies its effects, pre-animated before the damage and applied after it, scaled by the owner's
 * count. It never retaliates or provokes retaliation.
 */
using UnityEngine;

public class ActionTargetedSimple : TargetedCreatureAction
{
	public ActionDamage damage;
	public ActionEffect[] effects;
	
	public override bool CanRetaliate()
	{
		return false;
	}
	
	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	protected override void Apply(FieldTile target)
	{
		CreatureStack creature = targetTile.creature;
		// An empty target tile does nothing.
		if (creature == null)
			return;

		var data = effects.PreAnimate(creature, animationSequence);
		if (damage.maxValue > 0)
			creature.TakeActionDamage(owner, this, damage, 1.0f, animationSequence);

		data.Apply(player, creature, owner.count);
	}
	
	public override float GetAverageDamage(CreatureStack enemy)
	{
		var data = CreatureStack.CalculateDamageData(enemy, owner, this, damage);
		// Example: 8 to 12 averages to 10, and criticalPercent 10 raises it to 10.5.
		float avgDamage = 0.5f * (data.minValue + data.maxValue);
		return (1.0f + damage.criticalPercent * 0.01f * 0.5f) * avgDamage;
	}
	
	public override DamageInput GetDamageInput(FieldTile target)
	{
		// No range or proximity adjustment applies, so the preview multiplier is always 1.0.
		return damage.CreateDamageInput(1.0f);
	}
}
