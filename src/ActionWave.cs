/*
 * Deals the configured damage to enemy creatures within radius steps of the target tile, leaving
 * out the centre tile. It does this with a breadth-first walk over a utility map borrowed from the
 * battle scene. Subclasses change what happens on each reached tile by overriding ApplyPerTarget,
 * and the AI estimate and damage preview use the same damage settings.
 */
using UnityEngine;

public class ActionWave : LegacyCreatureAction
{
    public ActionDamage damage;
    public int radius = 1;

    protected override void Apply(FieldTile target)
    {
        // Returning before the map is acquired means every AcquireUtilityMap here is matched by
        // the ReleaseUtilityMap at the end.
        if (damage.maxValue <= 0)
            return;

        BattleScene battleScene = SingletonBehaviour<BattleScene>.current;
        UtilityMap map = battleScene.AcquireUtilityMap();
        // Every mark must be cleared because the map is shared. Old value entries do no harm,
        // since value is only read on cells marked during this walk.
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
            // Example with radius 1: the centre has dist 0 and is not hit. Its six neighbours get
            // dist 1, are hit, and are not expanded further.
            int dist = map.map[x0.x, x0.y].value;

            if (dist > 0)
            {
                FieldTile tile = targetTile.field.GetTileAtIndex(x0.x, x0.y);

                ApplyPerTarget(tile);
            }

            if (dist < radius)
            {
                for (int i = 0; i < 6; i++)
                {
                    RalteNex.IntVector2 x1 = x0 + Utilities.Directions[i];

                    FieldTile tile1 = targetTile.field.GetTileAtIndex(x1.x, x1.y);

                    // Positions with no tile are neither hit nor expanded from.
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
        // Example: computed min 10 and max 20 give avg 15, and criticalPercent 20 scales it by 1.1
        // to 16.5.
        float avg = 0.5f * (damageData.minValue + damageData.maxValue);
        return (1.0f + damage.criticalPercent * 0.01f * 0.5f) * avg;    // Средний урон с учетом возможного крита.
    }
    public override DamageInput GetDamageInput(FieldTile target)
    {
        return damage.CreateDamageInput();
    }
    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        from = owner == null ? null : owner.tile;
        return 0;
    }
    protected virtual void ApplyPerTarget(FieldTile tile)
    {
        if ((tile.creature != null) && !tile.creature.isDead && (tile.creature.player != player))
            tile.creature.TakeActionDamage(owner, this, damage, 1.0f, animationSequence);
    }
}
