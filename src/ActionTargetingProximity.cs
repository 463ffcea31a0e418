/*
 * Accepts a tile that is free for the placeable when one of the player's creatures stands within
 * proximity steps of it. A breadth-first search from the tile runs on a utility map borrowed from
 * the battle scene. It walks through any tile regardless of what stands on it and stops at the
 * first creature of that player.
 */
using RalteNex;
using UnityEngine;

/// <summary>
/// Targets a free tile for a placeable that lies within the given proximity of one of the player's creatures.
/// </summary>
public class ActionTargetingProximity : ActionTargetingBase
{
    public Placeable placeableType;
    public int proximity = 1;

    public override ActionTargetType GetTargetType()
    {
        return ActionTargetType.FreeTile;
    }

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        if (!player || target.IsFreeFor(placeableType) == false)
            return ActionTargetCheckInfo.None;
        var r = ActionTargetCheckInfo.None;
        var um = SingletonBehaviour<BattleScene>.current.AcquireUtilityMap();
        var pos = target.index;
        um.map[pos.x, pos.y].marked = true;
        // value holds the steps still allowed. With proximity 2, neighbours get 1 and are
        // expanded, while their neighbours get 0 and are only checked. With proximity 0 or less
        // nothing is expanded, so the tile is refused, because a creature on the target tile
        // itself is never checked.
        um.map[pos.x, pos.y].value = proximity;
        if (proximity > 0)
            um.queue.Enqueue(pos);
        while (um.queue.Count > 0)
        {
            pos = um.queue.Dequeue();
            for (int i = 0; i < 6; ++i)
            {
                var pos2 = pos + Utilities.Directions[i];
                var t2 = target.field.GetTileAtIndex(pos2);
                if (!t2 || um.map[pos2.x, pos2.y].marked)
                    continue;
                if (t2.creature && t2.creature.player == player)
                {
                    r = ActionTargetCheckInfo.Action;
                    break;
                }
                um.map[pos2.x, pos2.y].value = um.map[pos.x, pos.y].value - 1;
                um.map[pos2.x, pos2.y].marked = true;
                if (um.map[pos2.x, pos2.y].value > 0)
                    um.queue.Enqueue(pos2);
            }
            if (r == ActionTargetCheckInfo.Action)
                break;
        }
        SingletonBehaviour<BattleScene>.current.ReleaseUtilityMap(um);
        return r;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        from = owner != null ? owner.tile : null;
        return 0;
    }
}
