/*
 * Abstract base component for battle actions. Subclasses supply targeting, availability, charges,
 * cooldown, retaliation rules and the Logic coroutine that carries the action out. The base holds
 * the owning creature stack and an optional player, and gives default damage data and
 * descriptions. EnumerateCreatureTargets combines the target type, the scene's alive creatures and
 * GetDistanceToAct to list the creatures the owner can reach with its action points.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using RalteNex;

public abstract class ActionBase : MonoBehaviour
{
	private BattlePlayer _player;

	public string className;
	public PPSpriteBundle iconSpriteBundle;
	[PPSpriteProperty("@iconSpriteBundle")]
	public string iconSprite;
	public bool isLocked;

	public abstract IEnumerator Logic(FieldTile target);
	public abstract ActionTargetType GetTargetType();
	public abstract bool IsAvailable();
	public abstract ActionTargetCheckInfo CheckTarget(FieldTile target);
	public abstract int GetChargesLeft();
	public abstract float GetCooldown();
	public abstract bool Consume();
	public abstract void NewTurn();
	public abstract bool CanRetaliate();
	public abstract bool CanProvokeRetaliation(CreatureStack retaliator);
	public abstract float GetAverageDamage(CreatureStack enemy);
	public abstract int GetDistanceToAct(FieldTile tile, out FieldTile from);

	public CreatureStack owner { get; private set; }
	public BattlePlayer player
	{
		get
		{
			// A player set explicitly takes priority; otherwise the owner's player is used, and
			// null when there is neither.
			return _player ? _player : (owner ? owner.player : null);
		}
	}

	public virtual void UpdateState()
	{
	}

	public virtual void Initialize()
	{
	}

	public virtual void SetOwner(CreatureStack owner)
	{
		this.owner = owner;
	}

	public virtual void SetPlayer(BattlePlayer player)
	{
		_player = player;
	}

	public virtual bool HasAvailabilityDescription()
	{
		return false;
	}

	public virtual string GetAvailabilityDescription()
	{
		return null;
	}

	public virtual ActionBase GetEffectiveAction()
	{
		return this;
	}

	public virtual ActionDamage GetDamageDisplayInfo()
	{
		return new ActionDamage();
	}

	public virtual DamageInput GetDamageInput(FieldTile target)
	{
		return new ActionDamage().CreateDamageInput(1);
	}

	public virtual IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		// Only the three creature-targeting types produce targets; any other type yields nothing.
		var targetType = GetTargetType();
		if (targetType != ActionTargetType.Ally && targetType != ActionTargetType.Enemy && targetType != ActionTargetType.AnyCreature)
		{
			yield break;
		}

		foreach (var stack in SingletonBehaviour<BattleScene>.current.aliveCreatures)
		{
			if ((targetType == ActionTargetType.Ally && stack.player == player) ||
				(targetType == ActionTargetType.Enemy && stack.player != player) ||
				(targetType == ActionTargetType.AnyCreature))
			{
				// Without an owner, every matching creature is listed with no distance.
				if (owner == null)
				{
					yield return new ActionTarget()
					{
						stack = stack,
					};
				}
				else
				{
					int ap = owner.GetActionPoints();
					FieldTile atkFrom;
					int dist = GetDistanceToAct(stack.tile, out atkFrom);
					// A negative distance means the creature is unreachable, and 0 means the
					// action is used in place. Otherwise the distance must be below the owner's
					// action points. Example: with 3 points, distance 2 is listed and distance 3
					// is not.
					if (dist >= 0)
					{
						if (dist == 0 || dist < ap)
						{
							yield return new ActionTarget()
							{
								stack = stack,
								distanceToAct = dist,
								positionToAct = atkFrom,
							};
						}
					}
				}
			}
		}
	}

	public bool CanTarget(FieldTile target)
	{
		var info = CheckTarget(target);
		// Both the full and the half result count as targetable.
		return info == ActionTargetCheckInfo.Action || info == ActionTargetCheckInfo.ActionHalf;
	}

	public virtual void StartWaitingState(WaitingForPlayerActionState state)
	{
	}

	public virtual void FinishWaitingState(WaitingForPlayerActionState state)
	{
	}
}
