/*
 * Buff that first costs the target part of its hit points, then applies both effects.
 */
using UnityEngine;
using RalteNex;

public class ActionBuffBackfire : ActionBuff
{
	public float hpDamageFactor;

	protected override void Apply(FieldTile target)
	{
		CreatureStack targetCreature = targetTile.creature;
		if (targetCreature == null)
		{
			return;
		}

		// effect2 is pre-animated before the damage, and its result is applied after it.
		var applyData = effect2.PreAnimate(targetCreature, animationSequence);

		// The damage is a share of max hit points but never drops hit points below 1. Example:
		// hitPoints 50, maxHitPoints 80 and factor 0.5 give min(49, 40) = 40.
		int hpDamage = Mathf.Min(targetCreature.hitPoints - 1, Mathf.FloorToInt(hpDamageFactor * targetCreature.GetEffectiveAttributes().maxHitPoints));
		if (hpDamage > 0)
		{
			targetCreature.TakeRawDamage(owner, this, hpDamage, false, false, animationSequence, null);
		}
		applyData.Apply(player, targetCreature, owner.count);

		SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, targetCreature, owner.count);
	}
}
