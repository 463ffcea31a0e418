/// <summary>
/// Moves the owning stack to the chosen tile if that tile is free for its creature: the stack's
/// position is set, the tile attaches the stack, and the battle scene animates the move. Without an
/// owner only the base availability check applies; with an owner, the action is unavailable at zero
/// effective speed. It never retaliates or provokes retaliation.
/// </summary>
public class ActionTeleport : TargetedCreatureAction
{
    protected override void Apply(FieldTile target)
    {
        if (!target.IsFreeForCreature(owner.creature))
            return;

        owner.SetPosition(target.transform.position);
        target.AttachStack(owner);
        SingletonBehaviour<BattleScene>.current.AnimateTileActions(owner, animationSequence);
    }
    public override bool IsAvailable()
    {
        if (!base.IsAvailable())
            return false;

        if (owner != null)
        {
            CreatureAttributes attributes = owner.GetEffectiveAttributes();
            if (attributes.effectiveSpeed == 0)
                return false;
        }
        return true;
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
