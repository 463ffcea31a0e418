/*
 * Summons a stack of the configured creature on the target tile, or on the nearest free tile found
 * by a breadth-first search around it. The action is its own IAnimation: Apply creates the stack
 * fully transparent and hands the action to animationSequence, whose Play starts AnimateOpacity.
 * That coroutine waits for texture and sound loading, starts the summon animation and sound, fades
 * the stack in, then reports itself finished. The action never retaliates and acts from the
 * owner's tile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RalteNex;

public class ActionSpawn : LegacyCreatureAction, IAnimation
{
	public int spawnCountPercent;
	public int spawnLeadershipPercent;
	public int spawnLeadership;
	public int spawnCount;
	public Creature creature;
	[CreatureAnimation("creature")]
	public string summonAnimation;
	
	public bool markSummoned = true;

	[PPSoundAlias]
	public string summonSound;

	bool _finishedAnimating;
	IPPOpaque _opaque;
	
	CreatureStack _stack;

	PPSound _summonSound;

	/// <summary>
	/// Only isFinished and Play do work; the other interface members are empty.
	/// </summary>
	bool IAnimation.isFinished { get { return _finishedAnimating; } }
	string IAnimation.currentEvent { get { return null; } }
	void IAnimation.SetAnimationSequence(AnimationSequence animationSequence) { }
	void IAnimation.SetOwner(CreatureStack owner) { }
	void IAnimation.SetTarget(FieldTile tile) { }
	void IAnimation.ReleaseAnimationSequence(AnimationSequence animationSequence) { }
	/// <summary>
	/// The coroutine is started by name, so renaming AnimateOpacity breaks the summon.
	/// </summary>
	void IAnimation.Play() { StartCoroutine("AnimateOpacity"); }
	void IAnimation.Stop() { }
	
	public override bool IsAvailable()
	{
		// Unavailable whenever the computed summon count is zero.
		return base.IsAvailable() && GetCount() > 0;
	}

	protected override void Apply(FieldTile target)
	{
		int summonCount = GetCount();
		if (summonCount <= 0)
			return;
		
		FieldTile tile = targetTile;
		// The search expands only through tiles that are not free and stops expanding once a free
		// neighbour is chosen.
		if (!tile.IsFreeForCreature(creature))
		{
			UtilityMap map = SingletonBehaviour<BattleScene>.current.AcquireUtilityMap();
			map.map[tile.tileX, tile.tileY].marked = true;
			map.queue.Enqueue(tile.index);
			FieldTile[,] tiles = SingletonBehaviour<BattleScene>.current.field.tiles;
			while (map.queue.Count > 0)
			{
				IntVector2 pos = map.queue.Dequeue();
				// After tile has been replaced by a free one, the remaining queue entries are
				// drained without expansion.
				if (tile.IsFreeForCreature(creature))
					continue;
				FieldTile currentTile = tiles[pos.x, pos.y];
				// Enumerating a FieldTile yields the tiles it links to, which are used here as
				// neighbours.
				foreach (FieldTile neighbor in currentTile)
				{
					if (map.map[neighbor.tileX, neighbor.tileY].marked)
						continue;
					map.map[neighbor.tileX, neighbor.tileY].marked = true;
					
					if (!neighbor.IsFreeForCreature(creature))
					{
						map.queue.Enqueue(neighbor.index);
						continue;
					}
					
					tile = neighbor;
					break;
				}
			}
			SingletonBehaviour<BattleScene>.current.ReleaseUtilityMap(map);
		}
		
		// If no free tile was reachable, nothing is spawned and no animation is played.
		if (!tile.IsFreeForCreature(creature))
			return;
		
		_stack = SingletonBehaviour<BattleScene>.current.InstantiateCreature(creature, player, tile, summonCount);
		_stack.isSummoned = markSummoned;
		// The summoned stack faces the same way as the owner.
		if (owner != null)
			_stack.creature.Look(owner.creature.isLookingLeft);
		
		_opaque = _stack.creature.sprite;
		// The stack starts invisible; AnimateOpacity raises opacity to 1.
		_opaque.opacity = 0.0f;
		
		_finishedAnimating = false;
		animationSequence.Play(this, null, null);
	}

	void Awake()
	{
		_summonSound = GlobalSingleton<PPSoundManager>.current.RequestSound(summonSound);
	}

	void OnDestroy()
	{
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_summonSound);
		_summonSound = null;
	}

	/// <summary>
	/// The first rule that applies sets the count, in this order: a percent of the owner's starting
	/// count, then a leadership ratio, then fixed leadership, then spawnCount. All use integer
	/// division. Example: 30% of startCount 7 gives 2. The leadership ratio with owner leadership
	/// 10, count 5, 50% and summoned leadership 4 gives 2500 / 400 = 6. A result of 0 falls through
	/// to the next rule.
	/// </summary>
	private int GetCount()
	{
		int count = 0;
		
		if (owner != null)
		{
			if (spawnCountPercent > 0)
				count = owner.startCount * spawnCountPercent / 100;
			else
			if (spawnLeadershipPercent > 0)
				count = owner.creature.metadata.leadership * owner.count * spawnLeadershipPercent / (creature.metadata.leadership * 100);
		}
		// Example: spawnLeadership 25 over a leadership of 10 gives 2.
		if (count <= 0 && spawnLeadership > 0)
			count = spawnLeadership / creature.metadata.leadership;
		if (count <= 0 && spawnCount > 0)
			count = spawnCount;
		return count;
	}
	
	IEnumerator AnimateOpacity()
	{
		// Waits at least one frame, then until neither texture nor sound loading is in progress.
		do { yield return null; }
		while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading);
		
		if (!string.IsNullOrEmpty(summonAnimation))
		{
			var animation = _stack.creature.SetAction(summonAnimation);
			if (animation != null)
				animationSequence.Monitor(animation);
		}
		
		GlobalSingleton<PPSoundManager>.current.PlaySound(_summonSound);
		// The stack reference is dropped once the sound starts; only the sprite is kept for the
		// fade.
		_stack = null;
		
		// At 2 opacity per second the fade takes about half a second.
		float step = 2.0f;
		while (_opaque.opacity < 1.0f)
		{
			yield return null;
			_opaque.opacity += step * Time.deltaTime;
		}
		_opaque = null;
		_finishedAnimating = true;
	}

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		// Spawning needs no movement, so the distance is always 0 from the owner's tile.
		from = owner != null ? owner.tile : null;
		return 0;
	}
}
