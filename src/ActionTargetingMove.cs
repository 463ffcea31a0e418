/*
 * Targets an empty tile the owner may occupy, within range of the owner; the walk distance comes
 * from the shared buff calculation.
 */
using UnityEngine;

public class ActionTargetingMove : ActionTargetingBase
{
    public int range = -1;

    public override ActionTargetType GetTargetType()
    {
        return ActionTargetType.FreeTile;
    }

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        if (owner)
        {
            // With an owner, range 0 allows no tile at all, a positive range is checked by
            // distance and a negative one is unlimited.
            if (range == 0)
                return ActionTargetCheckInfo.None;
            if (range > 0)
            {
                int r = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY, false);
                if (range >= 0 && r > range)
                    return ActionTargetCheckInfo.None;
            }
        }
        if (!target.creature && target.IsFreeFor(owner))
            return ActionTargetCheckInfo.Action;
        return ActionTargetCheckInfo.None;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        return ActionTargetingBuff.GetDistanceToAct(owner, tile, range, out from);
    }
}
