/*
 * Lets a spell hand targeting questions to an optional targeting component. Without one, the spell
 * reports target type None, refuses every tile and needs no targeting. Distance, creature
 * enumeration and waiting-state calls still go to the component directly and need it assigned.
 */
using System.Collections.Generic;

/// <summary>
/// Base class for spells that need to find targets that can be
/// reached with a moving.
/// </summary>
public abstract class TargetedSpell : Spell, ITargetedAction
{
    public ActionTargetingBase targeting;

    public override void Initialize()
    {
        // Links the component to this spell, which sets its owner and player.
        if (targeting)
            targeting.Initialize(this);
    }

    public override void UpdateState()
    {
        base.UpdateState();
        if (targeting)
            targeting.UpdateState();
    }

    public sealed override ActionTargetType GetTargetType()
    {
        return targeting ? targeting.GetTargetType() : ActionTargetType.None;
    }

    public sealed override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        return targeting ? targeting.CheckTarget(target) : ActionTargetCheckInfo.None;
    }

    /// <summary>
    /// Unlike the other delegating members, this one is not sealed and may be overridden.
    /// </summary>
    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        return targeting.GetDistanceToAct(tile, out from);
    }

    public sealed override IEnumerable<ActionTarget> EnumerateCreatureTargets()
    {
        return targeting.EnumerateCreatureTargets();
    }

    public override bool RequiresTargeting()
    {
        return targeting != null;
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
