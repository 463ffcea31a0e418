/*
 * Single-target buff. It deals optional damage to the creature on the action's target tile, adds a
 * built effect through the battle scene and applies a second effect, all scaled by the owner's
 * count. Its static GetDistanceToAct measures, over the hex field, how far the owner must walk
 * before the target is in range.
 */
using UnityEngine;
using RalteNex;

public class ActionBuff : LegacyCreatureAction
{
	public ActionDamage damage;
	public CreatureStackEffectBuilder effect;
	public ActionEffect effect2;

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
		// The creature is read from targetTile, not from the target argument.
		CreatureStack targetCreature = targetTile.creature;
		if (targetCreature == null)
		{
			return;
		}

		if (damage.maxValue > 0)
		{
			targetCreature.TakeActionDamage(owner, this, damage, 1, animationSequence);
		}

		SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, targetCreature, owner.count);
		effect2.Apply( player, targetCreature, owner.count, animationSequence);
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		return GetDistanceToAct(tile, owner, range, out from);
	}

	public override float GetAverageDamage(CreatureStack enemy)
	{
		var dmg = CreatureStack.CalculateDamageData(enemy, owner, this, damage, 1f);
		var avgDmg = 0.5f * (dmg.minValue + dmg.maxValue);
		return (1 + damage.criticalPercent * 0.01f * 0.5f) * avgDmg;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(1);
	}

	public static int GetDistanceToAct(FieldTile tile, CreatureStack owner, int range, out FieldTile from)
	{
		// A range of 0 or less is used from the owner's tile, at distance 0.
		if (range <= 0)
		{
			from = owner == null ? null : owner.tile;
			return 0;
		}

		var scene = SingletonBehaviour<BattleScene>.current;
		var map = scene.AcquireUtilityMap();

		// First pass: flood out from the target over every existing tile, ignoring passability,
		// and store -d-2 for each tile at distance d. Every tile within range ends up with a value
		// below -1. Example: range 1 marks the target with -2 and its six neighbours with -3.
		map.map[tile.tileX, tile.tileY].value = -2;
		map.queue.Enqueue(new IntVector2(tile.tileX, tile.tileY));
		while (map.queue.Count > 0)
		{
			var node = map.queue.Dequeue();
			// A node at distance d holds -d-2, so this gives d+1, the distance of its neighbours.
			int dist = -map.map[node.x, node.y].value - 2 + 1;
			for (int i = 0; i < 6; i++)
			{
				var next = node + Utilities.Directions[i];
				var nextTile = scene.field.GetTileAtIndex(next);
				if (nextTile == null || map.map[next.x, next.y].value < 0)
				{
					continue;
				}
				map.map[next.x, next.y].value = -dist - 2;
				// Tiles exactly at distance range are marked but never expanded.
				if (range >= dist + 1)
				{
					map.queue.Enqueue(next);
				}
			}
		}

		FieldTile ownerTile = owner.tile;
		int val = map.map[ownerTile.tileX, ownerTile.tileY].value;
		int distToAct = -1;
		if (val < -1)
		{
			from = ownerTile;
			distToAct = 0;
		}
		else
		{
			from = null;

			// Second pass: breadth-first walk from the owner over passable tiles, reusing value as
			// the step count. It stops at the first in-range tile that is free for the owner.
			map.map[ownerTile.tileX, ownerTile.tileY].marked = true;
			map.map[ownerTile.tileX, ownerTile.tileY].value = 0;
			map.queue.Enqueue(new IntVector2(ownerTile.tileX, ownerTile.tileY));
			while (distToAct == -1 && map.queue.Count > 0)
			{
				var node = map.queue.Dequeue();

				for (int i = 0; i < 6; i++)
				{
					var next = node + Utilities.Directions[i];
					var nextTile = scene.field.GetTileAtIndex(next);
					if (nextTile == null || !nextTile.isPassableThrough || map.map[next.x, next.y].marked)
					{
						continue;
					}

					val = map.map[next.x, next.y].value;
					if (val < -1 && nextTile.IsFreeFor(owner))
					{
						// That tile becomes the spot the action is used from. If no such tile is
						// found, the result stays -1 and from stays null.
						distToAct = map.map[node.x, node.y].value + 1;
						from = nextTile;
						break;
					}

					map.map[next.x, next.y].marked = true;
					map.map[next.x, next.y].value = map.map[node.x, node.y].value + 1;
					map.queue.Enqueue(next);
				}
			}
		}

		scene.ReleaseUtilityMap(map);
		return distToAct;
	}
}
