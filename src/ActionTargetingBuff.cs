/*
 * Decides which tiles a buff-style action may target and how far its owner must walk to use it.
 * CheckTarget filters first by range from the owner, then by whether the tile is empty or holds an
 * ally, an enemy or any creature. The static GetDistanceToAct is shared with the move and
 * placement targetings. It finds distances with two breadth-first passes over a utility map
 * borrowed from the battle scene and handed back before returning. While the game waits for the
 * player, a perimeter of the range is drawn around the owner.
 */
using RalteNex;
using UnityEngine;

/// <summary>
/// Targeting for actions applied to creatures (or free tiles, if allowed) within a range of the owner.
/// A buff or healing spell, for example.
/// </summary>
public class ActionTargetingBuff : ActionTargetingBase
{
    /// <summary>
    /// Treated as flags: FreeTile, Ally and Enemy are tested with a bitwise AND, but AnyCreature is
    /// matched only by exact equality.
    /// </summary>
    public ActionTargetType targetType;
    /// <summary>
    /// A negative range means unlimited: CheckTarget skips its distance test and GetDistanceToAct
    /// returns 0.
    /// </summary>
    public int range = -1;

    public override ActionTargetType GetTargetType()
    {
        return targetType;
    }

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        CreatureStack c = target.creature;
        var p = player;
        // The owner's current player overrides the one set at initialization; with no owner the
        // range test is skipped entirely.
        if (owner)
        {
            if (owner.player)
                p = owner.player;
            if (range >= 0)
            {
                int r = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY, true);
                if (range >= 0 && r > range)
                    return ActionTargetCheckInfo.None;
            }
        }

        if (!c)
        {
            if ((targetType & ActionTargetType.FreeTile) != 0 && target.IsFreeFor(null))
                return ActionTargetCheckInfo.Action;
            return ActionTargetCheckInfo.None;
        }
        if (targetType == ActionTargetType.AnyCreature)
            return ActionTargetCheckInfo.Action;

        // With no player known, neither ally nor enemy creatures can be accepted.
        if (p && p == c.player && (targetType & ActionTargetType.Ally) != 0)
            return ActionTargetCheckInfo.Action;
        if (p && p != c.player && (targetType & ActionTargetType.Enemy) != 0)
            return ActionTargetCheckInfo.Action;

        return ActionTargetCheckInfo.None;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        return GetDistanceToAct(owner, tile, range, out from);
    }

    public static int GetDistanceToAct(CreatureStack stack, FieldTile tile, int range, out FieldTile from)
    {
        // With unlimited range, or when the creature already stands on the tile, it acts from its
        // current tile with no movement.
        if (range < 0 || stack.tile == tile)
        {
            from = !stack ? null : stack.tile;
            return 0;
        }

        // Range 0 means the creature must step onto the tile itself, so the tile must be free for
        // it; a negative distance from GetDistance leaves from null.
        if (range == 0)
        {
            if (!tile.IsFreeForCreature(stack.creature))
            {
                from = null;
                return -1;
            }
            var d = SingletonBehaviour<BattleScene>.current.GetDistance(stack.tile.index, tile.index, false);
            from = d < 0 ? null : tile;
            return d;
        }

        // Use utility map to calculate the distances from flood filling it
        // No need for a priority queue, so we don't use pathfinding.
        var bs = SingletonBehaviour<BattleScene>.current;
        var map = bs.AcquireUtilityMap();
        // First pass, from the target outward and ignoring passability: each reached cell stores
        // -(steps)-2, so -2 is the target and any value below -1 means within range. Unreached
        // cells must hold a non-negative value, since value < 0 doubles as the visited test.
        map.map[tile.tileX, tile.tileY].value = -2;
        map.queue.Enqueue(new IntVector2(tile.tileX, tile.tileY));
        while (map.queue.Count > 0)
        {
            var pos = map.queue.Dequeue();
            // dsq is the step count of the neighbours about to be set. With range 2, the target
            // (-2) gives dsq 1 and its neighbours get -3; those give dsq 2, and their neighbours
            // get -4 but are not expanded, since 2 < 3.
            int dsq = -map.map[pos.x, pos.y].value - 2 + 1;
            for (int i = 0; i < 6; ++i)
            {
                var pos2 = pos + Utilities.Directions[i];
                var t2 = bs.field.GetTileAtIndex(pos2);
                if (t2 == null || map.map[pos2.x, pos2.y].value < 0)
                    continue;
                map.map[pos2.x, pos2.y].value = -dsq - 2;
                if (range >= dsq + 1)
                    map.queue.Enqueue(pos2);
            }
        }
        // Find closest empty position
        var at = stack.tile;
        int atd = map.map[at.tileX, at.tileY].value;
        int distance = -1;
        // The owner already stands within range, so no move is needed.
        if (atd < -1)
        {
            from = at;
            distance = 0;
        }
        else
        {
            from = null;
            // Second pass, from the owner over passable tiles only: value is reused as the step
            // count from the owner, and marked records visited cells.
            map.map[at.tileX, at.tileY].marked = true;
            map.map[at.tileX, at.tileY].value = 0;
            map.queue.Enqueue(new IntVector2(at.tileX, at.tileY));
            while (distance == -1 && map.queue.Count > 0)
            {
                var pos = map.queue.Dequeue();
                for (int i = 0; i < 6; ++i)
                {
                    var pos2 = pos + Utilities.Directions[i];
                    var t2 = bs.field.GetTileAtIndex(pos2);
                    if (t2 == null || !t2.isPassableThrough || map.map[pos2.x, pos2.y].marked)
                        continue;
                    atd = map.map[pos2.x, pos2.y].value;
                    // The first in-range tile the creature can stand on ends the search, at its
                    // neighbour's step count plus one. An in-range tile that is not free is still
                    // walked through.
                    if (atd < -1 && t2.IsFreeFor(stack))
                    {
                        distance = map.map[pos.x, pos.y].value + 1;
                        from = t2;
                        break;
                    }
                    map.map[pos2.x, pos2.y].marked = true;
                    map.map[pos2.x, pos2.y].value = map.map[pos.x, pos.y].value + 1;
                    map.queue.Enqueue(pos2);
                }
            }
        }
        // The map is released on every path; distance stays -1 and from stays null when no
        // reachable free tile lies within range.
        bs.ReleaseUtilityMap(map);
        return distance;
    }

    public override void StartWaitingState(WaitingForPlayerActionState state)
    {
        var f = SingletonBehaviour<BattleScene>.current.field;
        // No perimeter is drawn without an owner, for unlimited or zero range, or when the range
        // reaches both the row count and the column count of the field.
        if (!owner || range <= 0 || range >= f.rows && range >= f.columns)
            return;
        state.BuildPerimeter(owner.tile.index, range);
    }
}
