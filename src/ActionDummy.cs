/// <summary>
/// An action that does nothing. It is never available, has no target type, applies nothing and
/// returns distance -1 with no start tile. It neither retaliates nor provokes retaliation.
/// </summary>
public class ActionDummy : CreatureAction
{
    public override ActionTargetType GetTargetType()
    {
        return ActionTargetType.None;
    }

    public override bool IsAvailable()
    {
        return false;
    }

    protected override void Apply(FieldTile target) {}

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        return ActionTargetCheckInfo.None;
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
        from = null;
        return -1;
    }
}
