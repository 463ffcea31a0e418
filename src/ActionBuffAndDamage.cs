/*
 * Buff that can split its damage and its effects across separate Apply calls.
 */
using UnityEngine;
using RalteNex;

public class ActionBuffAndDamage : ActionBuff
{
	public bool effectFirst;

	private int _order;

	protected override void StartAction(FieldTile target)
	{
		// Resets the call counter so each run of the action starts with the first part.
		_order = 0;
		base.StartAction(target);
	}

	protected override void Apply(FieldTile target)
	{
		CreatureStack targetCreature = targetTile.creature;
		if (targetCreature == null)
		{
			return;
		}

		// With allowMultipleApply, the first call after StartAction does only the damage and later
		// calls do only the effects; effectFirst reverses this. Without allowMultipleApply, every
		// call does both. Example with effectFirst false: call 0 deals damage, call 1 applies the
		// buff.
		if (!allowMultipleApply || (!effectFirst && _order == 0) || (effectFirst && _order > 0))
		{
			if (damage.maxValue > 0)
			{
				targetCreature.TakeActionDamage(owner, this, damage, 1, animationSequence);
			}
		}

		if (!allowMultipleApply || (!effectFirst && _order > 0) || (effectFirst && _order == 0))
		{
			SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, targetCreature, owner.count);
			effect2.Apply(player, targetCreature, owner.count, animationSequence);
		}

		++_order;
	}
}
