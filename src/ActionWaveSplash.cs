/*
 * Hits the creature on the target tile with the main damage, then walks breadth-first over tiles
 * up to radius steps away and deals splash damage to stacks on them. Splash targets follow the
 * primary target: stacks of that target's player are hit, or, when the target tile is empty, every
 * stack not owned by the caster's player. The walk uses a utility map borrowed from the battle
 * scene, which is released at the end.
 */
using UnityEngine;

public class ActionWaveSplash : LegacyCreatureAction
{
    public ActionDamage damage;
    public ActionDamage splashDamage;
    public int radius = 1;

    protected override void Apply(FieldTile target)
    {
        BattlePlayer targetPlayer = null;
        CreatureStack cs = targetTile.creature;
        if (cs != null)
            targetPlayer = cs.player;

        // The main hit ignores sides, so an allied creature on the target tile is damaged too.
        if ((targetTile.creature != null) && (damage.maxValue > 0))
            cs.TakeActionDamage(owner, this, damage, 1.0f, animationSequence);

        // Both checks run before the map is acquired, so leaving early never holds a map
        // unreleased.
        if ((splashDamage.maxValue <= 0) || (radius < 1))
            return;

        BattleScene battleScene = SingletonBehaviour<BattleScene>.current;
        UtilityMap map = battleScene.AcquireUtilityMap();

        for (int i = 0; i < battleScene.mapWidth; i++)
        {
            for (int j = 0; j < battleScene.mapHeight; j++)
                map.map[i, j].marked = false;
        }

        RalteNex.IntVector2 vec = new RalteNex.IntVector2(targetTile.tileX, targetTile.tileY);

        map.map[vec.x, vec.y].value = 0;
        map.map[vec.x, vec.y].marked = true;
        map.queue.Enqueue(vec);

        while (map.queue.Count != 0)
        {
            RalteNex.IntVector2 x0 = map.queue.Dequeue();
            // Dist 0 is the centre tile, which the main hit has already handled.
            int dist = map.map[x0.x, x0.y].value;

            if (dist > 0)
            {
                FieldTile tile = targetTile.field.GetTileAtIndex(x0.x, x0.y);
                CreatureStack tileStack = tile.creature;
                if (tileStack != null)
                {
                    // Example: striking an enemy stack splashes only that enemy player's stacks.
                    // If the primary target belongs to the caster's player, the caster's own
                    // stacks around it are hit instead.
                    if (((targetPlayer != null) && (tileStack.player == targetPlayer)) ||
                        ((targetPlayer == null) && (tileStack.player != player)))
                    {
                        tileStack.TakeActionDamage(owner, this, splashDamage, 1.0f, animationSequence);
                    }
                }
            }

            if (dist < radius)
            {
                for (int i = 0; i < 6; i++)
                {
                    RalteNex.IntVector2 x1 = x0 + Utilities.Directions[i];

                    FieldTile tile1 = targetTile.field.GetTileAtIndex(x1.x, x1.y);

                    if (tile1 != null)
                    {
                        if (!map.map[x1.x, x1.y].marked)
                        {
                            map.map[x1.x, x1.y].value = dist + 1;
                            map.map[x1.x, x1.y].marked = true;
                            map.queue.Enqueue(x1);
                        }
                    }
                }
            }
        }
        battleScene.ReleaseUtilityMap(map);
    }
    public override bool CanRetaliate()
    {
        return false;
    }
    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }
    public override float GetAverageDamage(CreatureStack enemy)
    {
        DamageData damageData = CreatureStack.CalculateDamageData(enemy, owner, this, damage, 1.0f);
        // Only the main damage feeds this estimate; splash damage is not counted.
        float avg = 0.5f * (damageData.minValue + damageData.maxValue);
        return (1.0f + damage.criticalPercent * 0.01f * 0.5f) * avg;    // Средний урон с учетом возможного крита.
    }
    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        from = owner == null ? null : owner.tile;
        return 0;
    }
    public override DamageInput GetDamageInput(FieldTile target)
    {
        return damage.CreateDamageInput();
    }
}
