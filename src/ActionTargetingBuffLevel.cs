/// <summary>
/// Buff targeting that, with a positive maxLevel, refuses creatures whose metadata level exceeds
/// it; empty tiles and a maxLevel of zero or less keep the base result.
/// </summary>
public class ActionTargetingBuffLevel : ActionTargetingBuff
{
    public int maxLevel;

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        ActionTargetCheckInfo r = base.CheckTarget(target);
        if (maxLevel <= 0)
            return r;
        CreatureStack c = target.creature;
        return !c || c.creature.metadata.level <= maxLevel ? r : ActionTargetCheckInfo.None;
    }
}
