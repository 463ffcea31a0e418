/*
 * Buff targeting that accepts a creature only if at least one entry of its specialActions is
 * non-null; empty tiles keep whatever the base buff check returned.
 */
using UnityEngine;

public class ActionTargetingBuffAbilities : ActionTargetingBuff
{
    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        ActionTargetCheckInfo r = base.CheckTarget(target);
        CreatureStack c = target.creature;
        if (!c)
            return r;
        if (c.creature.specialActions != null)
        {
            for (int i = 0; i < c.creature.specialActions.Length; ++i)
            {
                if (c.creature.specialActions[i])
                    return r;
            }
        }
        return ActionTargetCheckInfo.None;
    }
}
