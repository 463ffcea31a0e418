/*
 * Lets a creature action hand all targeting questions to a separate targeting component.
 * Initialize must run first so the component learns its action, owner and player. The targeting
 * field must be assigned, because every call goes to it directly.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for creature actions that need to find targets that can be
/// reached with a moving (i.e. mostly attacks and skills).
/// </summary>
public abstract class TargetedCreatureAction : CreatureAction, ITargetedAction
{
    public ActionTargetingBase targeting;

    public override void Initialize()
    {
        targeting.Initialize(this);
    }

    public override void UpdateState()
    {
        base.UpdateState();
        // The component's cached state is refreshed together with the action's.
        targeting.UpdateState();
    }

    /// <summary>
    /// Sealed, so subclasses cannot answer targeting questions differently from the component.
    /// </summary>
    public sealed override ActionTargetType GetTargetType()
    {
        return targeting.GetTargetType();
    }

    public sealed override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        return targeting.CheckTarget(target);
    }

    public sealed override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        return targeting.GetDistanceToAct(tile, out from);
    }

    public sealed override IEnumerable<ActionTarget> EnumerateCreatureTargets()
    {
        return targeting.EnumerateCreatureTargets();
    }

    public ActionTargetingBase GetTargeting()
    {
        return targeting;
    }

    public override void StartWaitingState(WaitingForPlayerActionState state)
    {
        targeting.StartWaitingState(state);
    }

    public override void FinishWaitingState(WaitingForPlayerActionState state)
    {
        targeting.FinishWaitingState(state);
    }
}
