/*
 * Accepts empty tiles within range of the owner that are free for the creature being placed,
 * falling back to the owner's creature when none is set. Occupied tiles are always refused.
 */
using UnityEngine;

/// <summary>
/// Targeting is used to place new creatures on the battlefield.
/// Note: using this targeting will not spawn the creature.
/// </summary>
public class ActionTargetingPlaceCreature : ActionTargetingBase
{
    public Creature creature;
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
            // With an owner, range 0 refuses every tile; without an owner no range applies.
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
            Creature cc = creature;
            // With no creature set and no owner, null is passed on to IsFreeForCreature.
            if (!cc && owner)
                cc = owner.creature;
            if (target.IsFreeForCreature(cc))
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
