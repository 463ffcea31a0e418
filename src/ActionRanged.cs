/*
 * Implements a ranged creature action whose behaviour changes when an enemy stack occupies a tile
 * enumerated from the owner's tile. UpdateState recomputes that proximity flag, and availability,
 * targeting, animation and damage all read it. With Disallowed the action is unavailable and has
 * no targets, with Melee targets are limited to adjacent tiles, and in either mode
 * proximityDamageFactor replaces the normal damage factor. Beyond rangeAccurate hex distance,
 * damage is halved in Apply, in previews and in target hints. GetDistanceToAct runs breadth-first
 * searches on a pooled utility map to count the steps the owner needs before it can shoot, falling
 * back to a melee path under Melee.
 */
using UnityEngine;
using System.Collections.Generic;
using RalteNex;

public enum ActionRangedProximity
{
	None,
	Disallowed,
	Melee
}

public class ActionRanged : LegacyCreatureAction
{
	/// <summary>
	/// Hex distance up to which damage is full; a greater distance halves it, and zero or less
	/// turns the check off.
	/// </summary>
	public int rangeAccurate;
	public ActionRangedProximity proximity = ActionRangedProximity.None;
	/// <summary>
	/// Used in place of the range factor, not multiplied with it, whenever the owner is in
	/// proximity.
	/// </summary>
	public float proximityDamageFactor = 1.0f;
	
	/// <summary>
	/// Returned as is by CanRetaliate, so the field's spelling is what serialized data must use.
	/// </summary>
	public bool canRetailate = true;
	public bool canProvokeRetaliation = true;
	
	public ActionDamage damage;
	public ActionEffect[] effects;
	public AnimationBase proximityAnimation;

	/// <summary>
	/// Cached by UpdateState, so it holds the last computed value until UpdateState runs again.
	/// </summary>
	private bool _inProximity;

	public bool inProximity { get { return _inProximity; } }

	protected override IAnimation ResolveAnimation()
	{
		if (_inProximity && proximityAnimation != null)
		{
			AnimationBase animation = AnimationBase.GetAnimation(proximityAnimation);
			if (animation != null)
				return animation;
		}
		return base.ResolveAnimation();
	}
	
	protected override void Apply(FieldTile target)
	{
		// Effects are pre-animated before damage is dealt and applied after it, scaled by the
		// owner's count, or by 1 when there is no owner; note the target comes from targetTile,
		// not the parameter.
		ActionEffectApplyData[] data = effects.PreAnimate(targetTile.creature, animationSequence);
		if (damage.maxValue > 0)
		{
			float factor = 1.0f;
			// Example: with rangeAccurate 3 and a target 5 tiles away the factor becomes 0.5; at 3
			// tiles it stays 1.0.
			if (owner != null && rangeAccurate > 0)
			{
				int dist = SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.tileX, owner.tile.tileY, targetTile.tileX, targetTile.tileY, true);
				if (dist > rangeAccurate)
					factor = 0.5f;
			}
			
			// Proximity overrides the range halving, so the factor is exactly
			// proximityDamageFactor whenever an enemy is adjacent.
			if (_inProximity)
				factor = proximityDamageFactor;
			
			targetTile.creature.TakeActionDamage(owner, this, damage, factor, animationSequence);
		}
		data.Apply(player, targetTile.creature, owner == null ? 1 : owner.count);
	}
	
	/// <summary>
	/// Mirrors the factor logic of Apply for previews; with no creature on the target, the input is
	/// built with a multiplier of 1.0.
	/// </summary>
	public override DamageInput GetDamageInput(FieldTile target)
	{
		float damageMultiplier = 1.0f;
		if (damage.maxValue > 0 && target && target.creature)
		{
			if (owner != null && rangeAccurate > 0)
			{
				int dist = SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.tileX, owner.tile.tileY, target.tileX, target.tileY, true);
				if (dist > rangeAccurate)
					damageMultiplier = 0.5f;
			}
			
			if (_inProximity)
				damageMultiplier = proximityDamageFactor;
		}
		return damage.CreateDamageInput(damageMultiplier);
	}
	
	public override ActionDamage GetDamageDisplayInfo()
	{
		// Actions without damage of their own defer to the base display info.
		if (damage.maxValue <= 0)
			return base.GetDamageDisplayInfo();
		return damage;
	}

	public override void UpdateState()
	{
		// Reset first; the first enemy-owned creature found among the enumerated tiles sets the
		// flag and stops the scan.
		_inProximity = false;
		
		if (owner != null)
		foreach (var tile in owner.tile)
		{
			if (tile.creature != null && tile.creature.player != owner.player)
			{
				_inProximity = true;
				break;
			}
		}
	}

	public override bool IsAvailable()
	{
		// Only Disallowed blocks the action while in proximity; None and Melee keep it available.
		return base.IsAvailable() && (!_inProximity || proximity != ActionRangedProximity.Disallowed);
	}

	public override bool HasAvailabilityDescription()
	{
		return (_inProximity && proximity == ActionRangedProximity.Disallowed) || base.HasAvailabilityDescription();
	}
	
	public override string GetAvailabilityDescription()
	{
		// The localized fallback is used only when the base returns null.
		return base.GetAvailabilityDescription() ?? Localization.GetMessage("Actions.RangedNotAvailable");
	}

	public override float GetAverageDamage(CreatureStack enemy)
	{
		var data = CreatureStack.CalculateDamageData(enemy, owner, this, damage);
		// Expected damage is the midpoint of the range, raised by half the critical percent;
		// example: 10 to 20 gives 15, and criticalPercent 20 gives 15 × 1.1 = 16.5.
		float avgDamage = 0.5f * (data.minValue + data.maxValue);
		return (1.0f + damage.criticalPercent * 0.01f * 0.5f) * avgDamage;
	}
	
	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		// -1 means the action cannot be performed from any reachable tile.
		if (owner == null)
		{
			from = null;
			return -1;
		}
		
		// With no range limits and no proximity rule, the owner can act from where it stands, at
		// distance 0.
		bool checkRange = range >= 0 || rangeMin > 0;
		if (!checkRange && proximity == ActionRangedProximity.None)
		{
			from = owner.tile;
			return 0;
		}
		
		var distance = GetRangedDistance(tile, checkRange, out from);
		// A stack with zero effective speed cannot move, so any position that needs steps counts
		// as unreachable; under Melee the melee search is then tried.
		if (distance > 0 && owner != null && owner.GetEffectiveAttributes().effectiveSpeed == 0)
			distance = -1;
		if (distance == -1 && proximity == ActionRangedProximity.Melee)
			distance = GetMeleeDistance(tile, out from);
		return distance;
	}
	
	/// <summary>
	/// Breadth-first search from the owner's tile over passable tiles. When a neighbour of the
	/// dequeued tile is the target and the dequeued tile is free for the owner, it returns that
	/// tile's step count and that tile as from. The utility map is released on both exits.
	/// </summary>
	private int GetMeleeDistance(FieldTile tile, out FieldTile from)
	{
		var tileFrom = owner.tile;
		
		var battleScene = SingletonBehaviour<BattleScene>.current;
		var uMap = battleScene.AcquireUtilityMap();
		uMap.map[tileFrom.tileX, tileFrom.tileY].marked = true;
		uMap.map[tileFrom.tileX, tileFrom.tileY].value = 0;
		uMap.queue.Enqueue(new IntVector2(tileFrom.tileX, tileFrom.tileY));
		
		while (uMap.queue.Count > 0)
		{
			var index = uMap.queue.Dequeue();
			// Six neighbours per tile, following the hex directions in Utilities.Directions.
			for (int i = 0; i < 6; i++)
			{
				var check = index + Utilities.Directions[i];
				FieldTile field = battleScene.field.GetTileAtIndex(check);
				
				// The target test comes before the passability test, so an occupied or impassable
				// target tile can still be attacked from beside it.
				if (field == tile && battleScene.field.GetTileAtIndex(index).IsFreeFor(owner))
				{
					int dist = uMap.map[index.x, index.y].value;
					battleScene.ReleaseUtilityMap(uMap);
					from = battleScene.field.GetTileAtIndex(index);
					return dist;
				}
				if (field == null || !field.isPassableThrough)
					continue;
				if (uMap.map[check.x, check.y].marked)
					continue;
				
				uMap.map[check.x, check.y].marked = true;
				uMap.map[check.x, check.y].value = uMap.map[index.x, index.y].value + 1;
				uMap.queue.Enqueue(check);
			}
		}
		
		battleScene.ReleaseUtilityMap(uMap);
		from = null;
		return -1;
	}
	
	/// <summary>
	/// Labels the map, then searches from the owner. A value of -2-d marks a tile at distance d
	/// from the target within the range flood, and -1 marks a tile next to a living enemy when
	/// proximity applies. Values of 0 or more are tiles the flood never reached. The search then
	/// finds the nearest free tile whose label allows shooting.
	/// </summary>
	private int GetRangedDistance(FieldTile tile, bool checkRange, out FieldTile from)
	{
		var battleScene = SingletonBehaviour<BattleScene>.current;
		var uMap = battleScene.AcquireUtilityMap();
		
		if (checkRange)
		{
			// The target itself is labeled as distance 0.
			uMap.map[tile.tileX, tile.tileY].value = -2;
			if (rangeMin > 1 || range >= 1)
				uMap.queue.Enqueue(new IntVector2(tile.tileX, tile.tileY));
			
			while (uMap.queue.Count > 0)
			{
				var index = uMap.queue.Dequeue();
				// Decodes the dequeued tile's distance and adds one; example: the target's -2
				// gives d = 1, so its neighbours get -3, meaning distance 1.
				int d = -uMap.map[index.x, index.y].value - 2 + 1;
				for (int i = 0; i < 6; i++)
				{
					var check = index + Utilities.Directions[i];
					FieldTile field = battleScene.field.GetTileAtIndex(check);
					// Negative values are already labeled, so each tile keeps its first, shortest
					// distance.
					if (field == null || uMap.map[check.x, check.y].value < 0)
						continue;
					
					uMap.map[check.x, check.y].value = -d - 2;
					// Tiles at distance d + 1 are expanded only while still needed; with range 3,
					// tiles up to distance 3 get labels but tiles at 3 are not expanded further.
					if (rangeMin > d + 1 || range >= d + 1)
						uMap.queue.Enqueue(check);
				}
			}
		}
		
		// Overwrites tiles adjacent to living enemies with -1, which neither shooting test below
		// accepts, so the search avoids shooting positions next to enemies.
		if (proximity != ActionRangedProximity.None)
		{
			foreach (var s in battleScene.totalCreatures)
			{
				if (s.isDead || s.player == owner.player)
					continue;
				
				var index = new IntVector2(s.tile.tileX, s.tile.tileY);
				for (int j = 0; j < 6; j++)
				{
					var check = index + Utilities.Directions[j];
					FieldTile field = battleScene.field.GetTileAtIndex(check);
					if (field == null)
						continue;
					
					uMap.map[check.x, check.y].value = -1;
				}
			}
		}
		
		FieldTile tileFrom = owner.tile;
		int ownerValue = uMap.map[tileFrom.tileX, tileFrom.tileY].value;
		
		int dist = -1;
		// With no maximum range, an unlabeled owner tile is already past any minimum range;
		// otherwise the owner's labeled distance must be at least rangeMin.
		if (range < 0 && ownerValue >= 0)
		{
			from = tileFrom;
			dist = 0;
		}
		else if (ownerValue < -1 && (-ownerValue - 2) >= rangeMin)
		{
			from = tileFrom;
			dist = 0;
		}
		else
		{
			// The marked flag separates visited tiles from labels; each label is read before the
			// tile is overwritten with its step count.
			from = null;
			uMap.map[tileFrom.tileX, tileFrom.tileY].marked = true;
			uMap.map[tileFrom.tileX, tileFrom.tileY].value = 0;
			uMap.queue.Enqueue(new IntVector2(tileFrom.tileX, tileFrom.tileY));
			
			// Breadth-first order makes the first hit the position with the fewest steps.
			while (dist == -1 && uMap.queue.Count > 0)
			{
				var index = uMap.queue.Dequeue();
				
				for (int i = 0; i < 6; i++)
				{
					var check = index + Utilities.Directions[i];
					FieldTile field = battleScene.field.GetTileAtIndex(check);
					if (field == null || !field.isPassableThrough)
						continue;
					
					if (uMap.map[check.x, check.y].marked)
						continue;
					
					var value = uMap.map[check.x, check.y].value;
					// These are the same two tests used for the owner's tile, plus a free-tile
					// check.
					if (range < 0 && value >= 0 && field.IsFreeFor(owner))
					{
						dist = uMap.map[index.x, index.y].value + 1;
						from = field;
						break;
					}
					
					if (value < -1 && ((-value - 2) >= rangeMin && field.IsFreeFor(owner)))
					{
						dist = uMap.map[index.x, index.y].value + 1;
						from = field;
						break;
					}
					
					uMap.map[check.x, check.y].marked = true;
					uMap.map[check.x, check.y].value = uMap.map[index.x, index.y].value + 1;
					uMap.queue.Enqueue(check);
				}
			}
		}
		
		// The map is returned to the battle scene's pool on every path before returning.
		battleScene.ReleaseUtilityMap(uMap);
		return dist;
	}

	public override IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		// Disallowed in proximity yields no targets at all.
		if (inProximity && proximity == ActionRangedProximity.Disallowed)
			return new ActionTarget[0];
		
		// Under Melee in proximity, only creatures on enumerated adjacent tiles are offered.
		if (inProximity && proximity == ActionRangedProximity.Melee)
			return EnumerateProximityCreatureTargets();

		return base.EnumerateCreatureTargets();
	}
	
	public override ActionTargetCheckInfo CheckTarget(FieldTile target)
	{
		if (_inProximity && proximity == ActionRangedProximity.Melee)
		{
			// The target counts as adjacent only if its offset from the owner equals one of the
			// six direction vectors.
			var offset = new IntVector2(target.tileX - owner.tile.tileX, target.tileY - owner.tile.tileY);
			bool inBounds = false;
			for (int i = 0; i < 6; i++)
			if (offset == Utilities.Directions[i])
			{
				inBounds = true;
				break;
			}
			
			if (!inBounds)
				return ActionTargetCheckInfo.None;
		}
		
		var info = base.CheckTarget(target);
		
		// A Melee shot with a reduced factor is hinted as ActionHalf for any factor below 1, such
		// as 0.75.
		if (info == ActionTargetCheckInfo.Action && _inProximity && proximity == ActionRangedProximity.Melee && proximityDamageFactor < 1.0f)
			return ActionTargetCheckInfo.ActionHalf;
		
		// The accurate-range hint is reached only when the proximity rule did not already return.
		if (info == ActionTargetCheckInfo.Action && rangeAccurate > 0)
		{
			int dist = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY, true);
			if (dist > rangeAccurate)
				info = ActionTargetCheckInfo.ActionHalf;
		}
		
		return info;
	}
	
	public override bool CanRetaliate()
	{
		return canRetailate;
	}
	
	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return canProvokeRetaliation;
	}
	
	public override void StartWaitingState(WaitingForPlayerActionState state)
	{
		var battleScene = SingletonBehaviour<BattleScene>.current;
		var field = battleScene.field;
		// No perimeter is drawn for zero or unlimited range, for a range covering both field
		// dimensions, or when a minimum range exists.
		if (range <= 0 || (range >= field.rows && range >= field.columns) || rangeMin > 0)
			return;
		
		state.BuildPerimeter(owner.tile.index, range);
	}
	
	/// <summary>
	/// Targets are filtered by targetType against the acting player, and positionToAct is the
	/// owner's own tile, so no movement is implied.
	/// </summary>
	private IEnumerable<ActionTarget> EnumerateProximityCreatureTargets()
	{
		foreach (var tile in owner.tile)
		{
			if (tile.creature == null)
				continue;
			if (targetType == ActionTargetType.AnyCreature ||
				(targetType == ActionTargetType.Ally && tile.creature.player == player) || 
				(targetType == ActionTargetType.Enemy && tile.creature.player != player))
			    yield return new ActionTarget { stack = tile.creature, positionToAct = owner.tile };
		}
	}
}
