/*
 * Hits up to maxTargets random living creatures on the chosen side, optionally limited to given
 * creature classes, without the player picking a tile.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spell that hits a limited number of random creatures matching the target side and creature types.
/// </summary>
public class RandomTargetSpell : MultiTargetSpell
{
    public ActionTargetSide targetSide;
    public CreatureMetadata[] targetTypes;
    public int maxTargets = 1;
    
    public override bool IsAvailable()
    {
        if (targetSide == ActionTargetSide.None)
            return false;
        if (!base.IsAvailable())
            return false;
        foreach (CreatureStack aliveCreature in SingletonBehaviour<BattleScene>.current.aliveCreatures)
        {
            // Available only when at least one living creature matches.
            if (AppliesTo(aliveCreature))
                return true;
        }
        return false;
    }

    public override bool RequiresTargeting()
    {
        return false;
    }

    protected override void GetTargets(List<FieldTile> list)
    {
        if (targetSide == ActionTargetSide.None)
            return;
        foreach (CreatureStack aliveCreature in SingletonBehaviour<BattleScene>.current.aliveCreatures)
        {
            if (AppliesTo(aliveCreature))
                list.Add(aliveCreature.tile);
        }
        // Random entries are removed until maxTargets remain; for example, 5 matches with
        // maxTargets 2 lose 3. A maxTargets of 0 or less empties the list.
        while (list.Count > 0 && list.Count > maxTargets)
            list.RemoveAt(Random.Range(0, list.Count));
    }
    
    private bool AppliesTo(CreatureStack c)
    {
        if (targetType == ActionTargetType.None)
            return false;
        // Neutral creatures are never chosen; sides are compared by the players' side, not by
        // player identity.
        if (c.player.side == PlayerSide.Neutral)
            return false;
        if (targetSide == ActionTargetSide.Ally && c.player.side != player.side)
            return false;
        if (targetSide == ActionTargetSide.Enemy && c.player.side == player.side)
            return false;
        // Class names are compared; an empty or null targetTypes list accepts every class.
        if (targetTypes != null && targetTypes.Length != 0)
        {
            foreach (CreatureMetadata metadata in targetTypes)
            {
                if (c.creature.metadata.className == metadata.className)
                    return true;
            }
            return false;
        }
        return true;
    }
}
