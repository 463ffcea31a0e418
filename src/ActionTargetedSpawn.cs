/*
 * Targeted counterpart of ActionSpawn, sharing its tile search, count rules and fade-in. It adds a
 * spawnMinCount floor and an OnSuccess hook that subclasses use. After the fade completes, it runs
 * the battle scene's tile actions for the new stack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RalteNex;

public class ActionTargetedSpawn : TargetedCreatureAction, IAnimation
{
	public int spawnCountPercent;
	public int spawnLeadershipPercent;
	public int spawnLeadership;
	public int spawnCount;
	public int spawnMinCount;
	public Creature creature;
	[CreatureAnimation("creature")]
	public string summonAnimation;
	
	public bool markSummoned = true;

	[PPSoundAlias]
	public string summonSound;

	bool _finishedAnimating;
	IPPOpaque _opaque;
	
	/// <summary>
	/// Protected so OnSuccess overrides can use it; AnimateOpacity clears it once the summon sound
	/// plays.
	/// </summary>
	protected CreatureStack _stack;

	PPSound _summonSound;

	bool IAnimation.isFinished { get { return _finishedAnimating; } }
	string IAnimation.currentEvent { get { return null; } }
	void IAnimation.SetAnimationSequence(AnimationSequence animationSequence) { }
	void IAnimation.SetOwner(CreatureStack owner) { }
	void IAnimation.SetTarget(FieldTile tile) { }
	void IAnimation.ReleaseAnimationSequence(AnimationSequence animationSequence) { }
	void IAnimation.Play() { StartCoroutine("AnimateOpacity"); }
	void IAnimation.Stop() { }
	
	public override bool IsAvailable()
	{
		return base.IsAvailable() && GetCount() > 0;
	}

	protected override void Apply(FieldTile target)
	{
		int summonCount = GetCount();
		if (summonCount <= 0)
			return;
		
		FieldTile tile = targetTile;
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
		
		if (!tile.IsFreeForCreature(creature))
			return;
		
		_stack = SingletonBehaviour<BattleScene>.current.InstantiateCreature(creature, player, tile, summonCount);
		_stack.isSummoned = markSummoned;
		if (owner != null)
			_stack.creature.Look(owner.creature.isLookingLeft);
		
		_opaque = _stack.creature.sprite;
		_opaque.opacity = 0.0f;
		
		_finishedAnimating = false;
		// Runs after the stack exists and is transparent, before the animation sequence starts.
		OnSuccess(target);
		animationSequence.Play(this, null, null);
	}
	
	/// <summary>
	/// Hook for subclasses; by default it does nothing.
	/// </summary>
	protected virtual void OnSuccess(FieldTile target)
	{
		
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
		if (count <= 0 && spawnLeadership > 0)
			count = spawnLeadership / creature.metadata.leadership;
		if (count <= 0 && spawnCount > 0)
			count = spawnCount;
		// spawnMinCount is a floor; example: a minimum of 1 turns a computed 0 into 1, which also
		// keeps IsAvailable true.
		return Mathf.Max(spawnMinCount, count);
	}
	
	IEnumerator AnimateOpacity()
	{
		do { yield return null; }
		while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading);
		
		if (!string.IsNullOrEmpty(summonAnimation))
		{
			var animation = _stack.creature.SetAction(summonAnimation);
			if (animation != null)
				animationSequence.Monitor(animation);
		}
		
		GlobalSingleton<PPSoundManager>.current.PlaySound(_summonSound);
		// A local copy keeps the stack for AnimateTileActions after the field is cleared.
		var s = _stack;
		_stack = null;
		
		float step = 2.0f;
		while (_opaque.opacity < 1.0f)
		{
			yield return null;
			_opaque.opacity += step * Time.deltaTime;
		}
		_opaque = null;
		_finishedAnimating = true;
		
		// Tile actions run only after the fade has finished and the action has reported itself
		// finished.
		SingletonBehaviour<BattleScene>.current.AnimateTileActions(s, animationSequence);
	}

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}
}
