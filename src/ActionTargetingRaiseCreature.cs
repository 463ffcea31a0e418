/// <summary>
/// Targets tiles holding a dead creature. The top dead stack must exist, and its class name must
/// not start with any ignorePrefixes entry. After that, the place-creature rules for range and a
/// free tile decide. Accepted tiles get the neutral accent.
/// </summary>
public class ActionTargetingRaiseCreature : ActionTargetingPlaceCreature
{
    public string[] ignorePrefixes;

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        CreatureStack c = target.GetTopDeadCreature();
        if (!c) return ActionTargetCheckInfo.None;
        if (ignorePrefixes != null && ignorePrefixes.Length > 0)
        {
            string cn = c.creature.metadata.className;
            for (int i = 0; i < ignorePrefixes.Length; ++i)
            {
                if (cn.StartsWith(ignorePrefixes[i]))
                    return ActionTargetCheckInfo.None;
            }
        }
        return base.CheckTarget(target);
    }

    public override void ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
    {
        if (check == ActionTargetCheckInfo.Action) accent = FieldTileAccent.Neutral;
    }
}
