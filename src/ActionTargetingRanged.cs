/*
 * Decides where a ranged action's owner may act from and which tiles or creatures it may target on
 * the hex field, with an optional minimum range, maximum range and accurate range, and with rules
 * for enemies standing next to the owner. UpdateState caches whether an enemy is adjacent, and
 * CheckTarget and EnumerateCreatureTargets read that cached flag, so UpdateState has to run before
 * them whenever creatures move. GetDistanceToAct first looks for a shooting position with
 * GetRangedDistance. If none is found and proximity is Melee, it falls back to walking up with
 * GetMeleeDistance. Both searches borrow a utility map from the battle scene and give it back
 * before returning.
 */
using System.Collections.Generic;
using RalteNex;

public class ActionTargetingRanged : ActionTargetingBase {
	public ActionTargetType targetType;
	public int rangeMin;
	public int rangeAccurate;
	public ActionRangedProximity proximity;
	/// <summary>
	/// Set by UpdateState; true when any tile enumerated from the owner's tile holds a creature of
	/// another player.
	/// </summary>
	private bool _inProximity;
#pragma warning disable 0109
	/// <summary>
	/// Hides the base class range; a negative value means no upper limit.
	/// </summary>
	public new int range = -1;
#pragma warning restore 0109
	public bool reduceMeleeDamage = true;
	
	public bool inProximity {
		get { return this._inProximity; }
	}
	
	public override ActionTargetType GetTargetType () {
		return this.targetType;
	}
	
	public override void UpdateState () {
		// Stays false when there is no owner.
		this._inProximity = false;
		if (this.owner != null) {
			foreach (FieldTile ft in this.owner.tile) {
				if (ft.creature != null && ft.creature.player != this.owner.player) {
					this._inProximity = true;
					break;
				}
			}
		}
	}

	public override int GetDistanceToAct (FieldTile tile, out FieldTile from) {
		if (this.owner == null) {
			from = null;
			return -1;
		}
		
		// Range limits apply when either bound is set; with neither and no proximity rule, the
		// owner can act from where it stands, so the distance is 0.
		bool useRange = (this.range >= 0 || this.rangeMin > 0);
		if (!useRange && this.proximity == ActionRangedProximity.None) {
			from = this.owner.tile;
			return 0;
		}
		
		int ranged = this.GetRangedDistance(tile, useRange, out from);
		// A positive distance means the owner must move; an owner with zero effective speed
		// cannot, so the ranged option is dropped.
		if (ranged > 0 && this.owner != null && this.owner.GetEffectiveAttributes().effectiveSpeed == 0) {
			ranged = -1;
		}
		
		// Only when no shooting position was found does Melee proximity try walking up to the
		// target instead.
		if (ranged == -1 && this.proximity == ActionRangedProximity.Melee) {
			ranged = this.GetMeleeDistance(tile, out from);
		}
		
		return ranged;
	}

	public override IEnumerable<ActionTarget> EnumerateCreatureTargets () {
		// With an enemy adjacent, Disallowed yields no creature targets and Melee limits them to
		// tiles around the owner; otherwise the base enumeration applies.
		if (this.inProximity && this.proximity == ActionRangedProximity.Disallowed) {
			return new ActionTarget[0];
		} else if (this.inProximity && this.proximity == ActionRangedProximity.Melee) {
			return this.EnumerateProximityCreatureTargets();
		} else {
			return base.EnumerateCreatureTargets();
		}
	}
	
	public override ActionTargetCheckInfo CheckTarget (FieldTile target) {
		if (this._inProximity && this.proximity == ActionRangedProximity.Disallowed) {
			return ActionTargetCheckInfo.None;
		}
		
		// In melee mode only the six hex neighbours count: the offset from owner to target must
		// equal one of Utilities.Directions.
		if (this._inProximity && this.proximity == ActionRangedProximity.Melee) {
			IntVector2 vec = new IntVector2(target.tileX - this.owner.tile.tileX, target.tileY - this.owner.tile.tileY);
			bool valid = false;
			for (int i = 0; i < 6; ++i) {
				if (vec == Utilities.Directions[i]) {
					valid = true;
					break;
				}
			}
			
			if (!valid) {
				return ActionTargetCheckInfo.None;
			}
		}
		
		ActionTargetCheckInfo legacy = this.CheckTargetLegacy(target);
		
		// A valid melee strike is halved when reduceMeleeDamage is set; otherwise a target farther
		// than rangeAccurate is halved, e.g. rangeAccurate 3 and distance 5 give ActionHalf while
		// distance 3 keeps Action.
		if (legacy == ActionTargetCheckInfo.Action && this._inProximity && this.proximity == ActionRangedProximity.Melee && this.reduceMeleeDamage) {
			return ActionTargetCheckInfo.ActionHalf;
			
		} else if (legacy == ActionTargetCheckInfo.Action && this.rangeAccurate > 0) {
			int dist = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, this.owner.tile.tileX, this.owner.tile.tileY, true);
			if (dist > this.rangeAccurate) {
				return ActionTargetCheckInfo.ActionHalf;
			}
		}
		
		return legacy;
	}

	public override void StartWaitingState (WaitingForPlayerActionState state) {
		Field field = SingletonBehaviour<BattleScene>.current.field;
		// No perimeter is drawn without an owner, without an upper range, when the range reaches
		// both field dimensions, or when a minimum range is set.
		if (!this.owner || this.range <= 0 || (this.range >= field.rows && this.range >= field.columns) || this.rangeMin > 0) {
			return;
		}
		
		state.BuildPerimeter(this.owner.tile.index, this.range);
	}
	
	/// <summary>
	/// Applies the distance bounds first, then decides by the tile's content; without an owner the
	/// bounds are skipped and only AnyCreature can match a creature.
	/// </summary>
	private ActionTargetCheckInfo CheckTargetLegacy (FieldTile target) {
		CreatureStack stack = target.creature;
		
		BattlePlayer usePlayer = null;
		if (this.owner != null) {
			usePlayer = this.owner.player;
			
			if (this.range >= 0 || this.rangeMin > 0) {
				int dist = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, this.owner.tile.tileX, this.owner.tile.tileY, true);
				// Example: rangeMin 2 and range 5 accept distances 2 through 5.
				if (dist < this.rangeMin || (this.range >= 0 && dist > this.range)) {
					return ActionTargetCheckInfo.None;
				}
			}
		}
		
		if (stack == null) {
			if ((this.targetType & ActionTargetType.FreeTile) != 0 && target.IsFreeFor(null)) {
				return ActionTargetCheckInfo.Action;
			} else if (this.rangeMin > 0 && this.range != -1 && target.IsFreeFor(null)) {
				return ActionTargetCheckInfo.Hint;
			}
			return ActionTargetCheckInfo.None;
		}
		
		// AnyCreature is compared with ==, while Ally and Enemy are tested as bits against the
		// target's owner.
		if (this.targetType == ActionTargetType.AnyCreature) {
			return ActionTargetCheckInfo.Action;
		} else if (usePlayer != null && usePlayer == stack.player && (this.targetType & ActionTargetType.Ally) != 0) {
			return ActionTargetCheckInfo.Action;
		} else if (usePlayer != null && usePlayer != stack.player && (this.targetType & ActionTargetType.Enemy) != 0) {
			return ActionTargetCheckInfo.Action;
		}
		
		return ActionTargetCheckInfo.None;
	}
	
	/// <summary>
	/// Breadth-first search over passable tiles from the owner, storing each tile's step count. It
	/// stops at the first dequeued tile that borders the target and is free for the owner,
	/// returning that step count with the tile as the place to act from, or -1 if the search runs
	/// out.
	/// </summary>
	private int GetMeleeDistance (FieldTile tile, out FieldTile from) {
		FieldTile ownerTile = this.owner.tile;
		BattleScene scene = SingletonBehaviour<BattleScene>.current;
		UtilityMap map = scene.AcquireUtilityMap();
		
		map.map[ownerTile.tileX, ownerTile.tileY].marked = true;
		map.map[ownerTile.tileX, ownerTile.tileY].value = 0;
		
		map.queue.Enqueue(new IntVector2(ownerTile.tileX, ownerTile.tileY));
		while (map.queue.Count > 0) {
			IntVector2 current = map.queue.Dequeue();
			
			for (int i = 0; i < 6; ++i) {
				IntVector2 neighVec = current + Utilities.Directions[i];
				FieldTile neighTile = scene.field.GetTileAtIndex(neighVec);
				// The target tile is never entered; finding it as a neighbour is what ends the
				// search.
				if (neighTile == tile && scene.field.GetTileAtIndex(current).IsFreeFor(this.owner)) {
					int result = map.map[current.x, current.y].value;
					scene.ReleaseUtilityMap(map);
					from = scene.field.GetTileAtIndex(current);
					return result;
				} else if (neighTile == null || !neighTile.isPassableThrough || map.map[neighVec.x, neighVec.y].marked) {
					continue;
				}
				
				map.map[neighVec.x, neighVec.y].marked = true;
				map.map[neighVec.x, neighVec.y].value = map.map[current.x, current.y].value + 1;
				map.queue.Enqueue(neighVec);
			}
		}
		
		scene.ReleaseUtilityMap(map);
		from = null;
		return -1;
	}
	
	/// <summary>
	/// Runs three passes over one utility map. The first marks tiles within range of the target,
	/// storing distance d as -d-2, so the target holds -2 and its ring holds -3; this pass ignores
	/// passability. The second writes -1 around every living enemy when a proximity rule is set.
	/// The third searches from the owner for the nearest walkable tile whose value qualifies.
	/// </summary>
	private int GetRangedDistance (FieldTile tile, bool checkRange, out FieldTile from) {
		BattleScene scene = SingletonBehaviour<BattleScene>.current;
		UtilityMap map = scene.AcquireUtilityMap();
		
		if (checkRange) {
			map.map[tile.tileX, tile.tileY].value = -2;
			
			// The target is only expanded if some tile at distance 1 or more can matter.
			if (this.rangeMin > 1 || this.range >= 1) {
				map.queue.Enqueue(new IntVector2(tile.tileX, tile.tileY));
			}
			while (map.queue.Count > 0) {
				IntVector2 current = map.queue.Dequeue();
				// Decodes the current tile's distance and adds one: a value of -3 (distance 1)
				// gives 2, the distance of its neighbours.
				int distValue = -map.map[current.x, current.y].value - 2 + 1;
				
				for (int i = 0; i < 6; ++i) {
					IntVector2 neighVec = current + Utilities.Directions[i];
					FieldTile neighTile = scene.field.GetTileAtIndex(neighVec);
					// Negative values mark tiles already reached, so each tile keeps its first,
					// shortest distance.
					if (neighTile == null || map.map[neighVec.x, neighVec.y].value < 0) {
						continue;
					}
					
					map.map[neighVec.x, neighVec.y].value = -distValue - 2;
					
					// A neighbour is expanded while the next ring is still below rangeMin or
					// within range; e.g. range 2 marks rings 0, 1 and 2 and stops.
					if (this.rangeMin > (distValue + 1) || this.range >= (distValue + 1)) {
						map.queue.Enqueue(neighVec);
					}
				}
			}
		}
		
		if (this.proximity != ActionRangedProximity.None) {
			foreach (CreatureStack stack in scene.totalCreatures) {
				if (stack.isDead || stack.player == this.owner.player) {
					continue;
				}
				
				IntVector2 vec = new IntVector2(stack.tile.tileX, stack.tile.tileY);
				
				for (int i = 0; i < 6; ++i) {
					IntVector2 neighVec = vec + Utilities.Directions[i];
					FieldTile neighTile = scene.field.GetTileAtIndex(neighVec);
					if (neighTile == null) {
						continue;
					}
					// -1 fails both acceptance tests below, so tiles next to an enemy are never
					// shooting positions; it also overwrites any distance from the first pass.
					map.map[neighVec.x, neighVec.y].value = -1;
				}
			}
		}
		
		FieldTile ownerTile = this.owner.tile;
		int ownerValue = map.map[ownerTile.tileX, ownerTile.tileY].value;
		int result = -1;
		
		// Without an upper range, a tile left non-negative qualifies (not too close, not next to
		// an enemy); otherwise it needs a range value whose distance is at least rangeMin.
		if (this.range < 0 && ownerValue >= 0) {
			from = ownerTile;
			result = 0;
		} else if (ownerValue < -1 && (-ownerValue - 2) >= this.rangeMin) {
			from = ownerTile;
			result = 0;
		} else {
			from = null;
			// From here marked tracks visits and value holds step counts from the owner, replacing
			// the range encoding on tiles already tested.
			map.map[ownerTile.tileX, ownerTile.tileY].marked = true;
			map.map[ownerTile.tileX, ownerTile.tileY].value = 0;
			
			map.queue.Enqueue(new IntVector2(ownerTile.tileX, ownerTile.tileY));
			
			while (result == -1 && map.queue.Count > 0) {
				IntVector2 current = map.queue.Dequeue();
				
				for (int i = 0; i < 6; ++i) {
					IntVector2 neighVec = current + Utilities.Directions[i];
					FieldTile neighTile = scene.field.GetTileAtIndex(neighVec);
					
					if (neighTile == null || !neighTile.isPassableThrough || map.map[neighVec.x, neighVec.y].marked) {
						continue;
					}
					
					ownerValue = map.map[neighVec.x, neighVec.y].value;
					
					// Candidates other than the owner's own tile must also be free for the owner.
					if (this.range < 0 && ownerValue >= 0 && neighTile.IsFreeFor(owner)) {
						result = map.map[current.x, current.y].value + 1;
						from = neighTile;
						break;
					} else if (ownerValue < -1 && (-ownerValue - 2) >= this.rangeMin && neighTile.IsFreeFor(owner)) {
						result = map.map[current.x, current.y].value + 1;
						from = neighTile;
						break;
					}
					
					map.map[neighVec.x, neighVec.y].marked = true;
					map.map[neighVec.x, neighVec.y].value = map.map[current.x, current.y].value + 1;
					map.queue.Enqueue(neighVec);
				}
			}
		}
		
		scene.ReleaseUtilityMap(map);
		return result;
	}

	private IEnumerable<ActionTarget> EnumerateProximityCreatureTargets () {
		// Creature types are compared with ==, and each target is attacked from the owner's
		// current tile.
		foreach (FieldTile tile in this.owner.tile) {
			if (tile.creature == null) {
				continue;
			} else if ((this.targetType == ActionTargetType.AnyCreature) || (this.targetType == ActionTargetType.Ally && tile.creature.player == this.player) || (this.targetType == ActionTargetType.Enemy && tile.creature.player != this.player)) {
				yield return new ActionTarget() { stack = tile.creature, positionToAct = this.owner.tile };
			}
		}
		yield break;
	}
}
