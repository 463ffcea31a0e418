/*
 * Accepts empty tiles within range of the owner that are free for the given placeable item;
 * occupied tiles are refused, and walking distance uses the shared buff calculation.
 */
using UnityEngine;

public class ActionTargetingPlaceItem : ActionTargetingBase
{
    public Placeable item;
    public int range = -1;

    public override ActionTargetType GetTargetType()
    {
        return ActionTargetType.FreeTile;
    }

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        int r;
        if (owner)
        {
            // With an owner, range 0 refuses all tiles and a negative range is unlimited; without
            // an owner only the emptiness test applies.
            if (range == 0)
                return ActionTargetCheckInfo.None;
            if (range > 0)
            {
                r = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY, true);
                if (range >= 0 && r > range)
                    return ActionTargetCheckInfo.None;
            }
        }
        CreatureStack c = target.creature;
        if (!c)
        {
            if (target.IsFreeFor(item))
                return ActionTargetCheckInfo.Action;
            return ActionTargetCheckInfo.None;
        }
        return ActionTargetCheckInfo.None;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        return ActionTargetingBuff.GetDistanceToAct(owner, tile, range, out from);
    }
}
