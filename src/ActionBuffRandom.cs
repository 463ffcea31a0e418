/*
 * Mass buff that picks up to maxTargets creatures at random from those passing AppliesTo. It uses
 * the same side and class filters as the all-creature buff.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HSCore;
using RalteNex;

public class ActionBuffRandom : ActionBuffMass
{
	public ActionTargetSide targetSide;
	public CreatureMetadata[] targetTypes;
	public int maxTargets = 1;

	public override bool IsAvailable()
	{
		if (targetSide == ActionTargetSide.None)
		{
			return false;
		}

		if (!base.IsAvailable())
		{
			return false;
		}

		foreach (var c in SingletonBehaviour<BattleScene>.current.aliveCreatures)
		{
			if (AppliesTo(c))
			{
				return true;
			}
		}
		return false;
	}

	protected override void GetTargets(List<FieldTile> list)
	{
		if (targetSide == ActionTargetSide.None)
		{
			return;
		}

		foreach (var c in SingletonBehaviour<BattleScene>.current.aliveCreatures)
		{
			if (AppliesTo(c))
			{
				list.Add(c.tile);
			}
		}

		// Drops random candidates until at most maxTargets remain; a maxTargets of 0 or less
		// empties the list. Example: five candidates with maxTargets 2 lose three at random.
		while (list.Count > 0 && list.Count > maxTargets)
		{
			list.RemoveAt(UnityEngine.Random.Range(0, list.Count));
		}
	}

	/// <summary>
	/// Rejects neutral creatures and creatures on the wrong side for targetSide. When targetTypes
	/// is set, it also rejects creatures whose class name matches none of the listed types.
	/// </summary>
	private bool AppliesTo(CreatureStack c)
	{
		if (targetType == ActionTargetType.None)
		{
			return false;
		}

		if (c.player.side == PlayerSide.Neutral)
		{
			return false;
		}

		if (targetSide == ActionTargetSide.Ally && c.player.side != player.side)
		{
			return false;
		}

		if (targetSide == ActionTargetSide.Enemy && c.player.side == player.side)
		{
			return false;
		}

		if (targetTypes != null &&  targetTypes.Length > 0)
		{
			foreach (var ct in targetTypes)
			{
				if (c.creature.metadata.className == ct.className)
				{
					return true;
				}
			}
			return false;
		}

		return true;
	}
}
