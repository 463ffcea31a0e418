/*
 * Buff targeting that needs a creature on the tile and refuses one whose effective custom
 * attributes mark skipTurn as true.
 */
using LitJson;

public class ActionTargetingBuffNoSkip : ActionTargetingBuff
{
    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        if (!target.creature)
        	return ActionTargetCheckInfo.None;
        ActionTargetCheckInfo b = base.CheckTarget(target);
        if (b != ActionTargetCheckInfo.Action)
        	return b;
        return ((JValue)target.creature.GetEffectiveAttributes().custom).Bool("skipTurn") ? ActionTargetCheckInfo.None : b;
    }
}
