using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Defines what kind of target an action can be applied to and
/// how to check if a specific target can be used with an action.
/// </summary>
public abstract class ActionTargetingBase : MonoBehaviour
{
    /// <summary>
    /// Action that is using this targeting. Only available after the Initialize() method has been called.
    /// Can be null, if this targeting is used outside of the actions.
    /// </summary>
    public ActionBase action { get; private set; }

    /// <summary>
    /// Player that owns the action. Only available after the Initialize() method has been called.
    /// Can be null, if this targeting is used outside of the actions or this is a neutral creature.
    /// </summary>
    public BattlePlayer player { get; private set; }

    /// <summary>
    /// The creature that owns the action. Only available after the Initialize() method has been called.
    /// Can be null, if this targeting is used outside of the actions or this belongs to an item.
    /// </summary>
    public CreatureStack owner { get; private set; }

    /// <summary>
    /// The action, owner and player are captured once here. Later changes to the action's owner are
    /// not seen unless SetOwner is called.
    /// </summary>
    public virtual void Initialize(ActionBase action)
    {
        this.action = action;
        owner = action.owner;
        player = action.player;
    }

    public virtual void SetOwner(CreatureStack owner)
    {
        this.owner = owner;
        // The player is replaced only when the new owner has a start player. Otherwise the
        // previous player stays.
        if (owner && owner.startPlayer)
            player = owner.startPlayer;
    }

    public abstract ActionTargetType GetTargetType();

    public abstract ActionTargetCheckInfo CheckTarget(FieldTile target);

    public virtual void Prepare()
    {
    }

    public virtual void FillTargets(List<FieldTile> targets)
    {
    }

    public virtual void UpdateState()
    {
    }

    public virtual void ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
    {
    }

    public abstract int GetDistanceToAct(FieldTile tile, out FieldTile from);

    public virtual void StartWaitingState(WaitingForPlayerActionState state)
    {
    }

    public virtual void FinishWaitingState(WaitingForPlayerActionState state)
    {
    }

    public virtual IEnumerable<ActionTarget> EnumerateCreatureTargets()
    {
        var type = GetTargetType();
        // Only creature-target types are enumerated. Free-tile targetings yield nothing.
        if (type != ActionTargetType.Ally && type != ActionTargetType.Enemy && type != ActionTargetType.AnyCreature)
            yield break;
        foreach (CreatureStack c in SingletonBehaviour<BattleScene>.current.aliveCreatures)
        {
            // The side is compared by player reference, not by PlayerSide.
            if (!(type == ActionTargetType.Ally && c.player == player || type == ActionTargetType.Enemy && c.player != player || type == ActionTargetType.AnyCreature))
                continue;
            // Without an owner, every matching creature is listed with no distance or position.
            if (!owner)
                yield return new ActionTarget { stack = c };
            else
            {
                int ap = owner.GetActionPoints();
                FieldTile atkFrom;
                int ds = GetDistanceToAct(c.tile, out atkFrom);
                // A distance of 0 is always allowed. Otherwise it must be strictly below the
                // action points, so 3 points allow distances 1 and 2. A result of -1, meaning
                // unreachable, is dropped.
                if (ds >= 0 && (ds == 0 || ds < ap))
                    yield return new ActionTarget { stack = c, distanceToAct = ds, positionToAct = atkFrom };
            }
        }
    }
}
