/*
 * A basic melee attack that defaults to range 1 against enemies. It damages the target's creature
 * and then applies each extra effect. Reach comes from a breadth-first search over the grid from
 * the owner's tile, which returns the number of steps to a free tile next to the target.
 * CheckTarget combines that distance with the owner's action points to decide whether the target
 * can be hit now, needs a move first, or is out of reach. Average damage is the middle of the
 * computed damage range, raised by the critical chance.
 */
using UnityEngine;

public class ActionMelee : LegacyCreatureAction
{
    public bool canRetaliate = true;
    public bool canProvokeRetaliation = true;
    public ActionDamage damage;

    public ActionEffect[] effects;

    public ActionMelee()
    {
        range = 1;
        targetType = ActionTargetType.Enemy;
    }

    protected override void Apply(FieldTile target)
    {
        // An action with a max damage of zero deals no damage and relies on its effects alone.
        if (damage.maxValue > 0)
            targetTile.creature.TakeActionDamage(owner, this, damage, 1f, animationSequence);

        if (effects != null && effects.Length > 0)
        {
            foreach (var effect in effects)
                effect.Apply(player, target.creature, owner ? owner.count : 1, animationSequence);
        }
    }

    public override ActionDamage GetDamageDisplayInfo()
    {
        return damage.maxValue <= 0 ? base.GetDamageDisplayInfo() : damage;
    }

    public override DamageInput GetDamageInput(FieldTile target)
    {
        return damage.CreateDamageInput(1f);
    }

    public override bool CanRetaliate()
    {
        return canRetaliate;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return canProvokeRetaliation;
    }

    public override float GetAverageDamage(CreatureStack enemy)
    {
        var data = CreatureStack.CalculateDamageData(enemy, owner, this, damage, 1f);
        var avg = 0.5f*(data.minValue + data.maxValue);
        // The critical chance is a percent, and a crit counts as adding half the average. With
        // criticalPercent 20 and avg 10, the result is (1 + 0.1) * 10 = 11.
        return (1f + damage.criticalPercent*0.01f*0.5f*1f)*avg;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        if (owner == null)
        {
            from = null;
            return -1;
        }

        var ownerTile = owner.tile;
        var scene = SingletonBehaviour<BattleScene>.current;
        var utility = scene.AcquireUtilityMap();
        // The owner's tile starts at distance 0, and each tile reached gets its parent's distance
        // plus one.
        utility.map[ownerTile.tileX, ownerTile.tileY].marked = true;
        utility.map[ownerTile.tileX, ownerTile.tileY].value = 0;
        utility.queue.Enqueue(new RalteNex.IntVector2(ownerTile.tileX, ownerTile.tileY));
        while (utility.queue.Count > 0)
        {
            var index = utility.queue.Dequeue();
            // Six neighbour directions from Utilities.Directions are tried around each tile.
            for (var i = 0; i < 6; i++)
            {
                var neighbour = index + Utilities.Directions[i];
                var neighbourTile = scene.field.GetTileAtIndex(neighbour);

                // When a neighbour is the target, the tile being expanded is a possible place to
                // stand. It is accepted only if the owner may occupy it, and its search distance
                // is returned. The search expands tiles in order of distance, so the first
                // accepted spot is one of the nearest.
                if (neighbourTile == tile)
                {
                    var ft = scene.field.GetTileAtIndex(index);
                    if (ft.IsFreeFor(owner))
                    {
                        var val = utility.map[index.x, index.y].value;
                        from = scene.field.GetTileAtIndex(index);
                        // The borrowed map must also be released on this early return.
                        scene.ReleaseUtilityMap(utility);
                        return val;
                    }
                }
                else
                {
                    // Tiles that are missing, impassable or already marked are not expanded. The
                    // target tile itself is never queued.
                    if (neighbourTile == null || !neighbourTile.isPassableThrough || utility.map[neighbour.x, neighbour.y].marked)
                        continue;

                    utility.map[neighbour.x, neighbour.y].marked = true;
                    utility.map[neighbour.x, neighbour.y].value = utility.map[index.x, index.y].value + 1;
                    utility.queue.Enqueue(neighbour);
                }
            }
        }
        scene.ReleaseUtilityMap(utility);

        from = null;
        return -1;
    }

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        var creature = target.creature;
        BattlePlayer ownerPlayer = null;
        var dist = 0;
        if (owner != null)
        {
            FieldTile ignoredFrom;
            dist = GetDistanceToAct(target, out ignoredFrom);
            // Distance 0 means attack now. A positive distance must be lower than the owner's
            // action points, so with 3 points the target may be at most 2 steps away.
            if (dist < 0 || (dist > 0 && dist >= owner.GetActionPoints()))
                return ActionTargetCheckInfo.None;
            ownerPlayer = owner.player;
        }

        if (creature == null)
        {
            if ((targetType & ActionTargetType.FreeTile) != 0 && target.IsFreeFor(null))
                return ActionTargetCheckInfo.Action;
            return ActionTargetCheckInfo.None;
        }

        // When reaching the target needs walking (dist greater than 0), the result is Move instead
        // of Action.
        if (targetType == ActionTargetType.AnyCreature)
            return dist == 0 ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.Move;

        if (ownerPlayer != null && ownerPlayer == creature.player && (targetType & ActionTargetType.Ally) != 0)
            return dist == 0 ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.Move;

        if (ownerPlayer != null && ownerPlayer != creature.player && (targetType & ActionTargetType.Enemy) != 0)
            return dist == 0 ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.Move;

        return ActionTargetCheckInfo.None;
    }
}
