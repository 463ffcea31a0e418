/*
 * Targets every living creature that passes AppliesTo, without manual targeting. The side setting,
 * the exclusion of neutral stacks and an optional list of creature classes decide the set.
 * IsAvailable needs at least one such creature, and GetTargets adds their tiles to the caller's
 * list.
 */
using System.Collections.Generic;

public class AllTargetSpell : MultiTargetSpell
{
    public ActionTargetSide targetSide;
    public CreatureMetadata[] targetTypes;

    public override bool IsAvailable()
    {
        // A target side of None makes the spell unusable and yields no targets.
        if (targetSide == ActionTargetSide.None)
            return false;

        if (!base.IsAvailable())
            return false;

        foreach (CreatureStack c in SingletonBehaviour<BattleScene>.current.aliveCreatures)
        {
            if (AppliesTo(c))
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

        foreach (CreatureStack c in SingletonBehaviour<BattleScene>.current.aliveCreatures)
        {
            if (AppliesTo(c))
                list.Add(c.tile);
        }
    }
    bool AppliesTo(CreatureStack c)
    {
        if (targetType == ActionTargetType.None)
            return false;
        // Neutral stacks are always left out. A targetSide other than Ally or Enemy applies no
        // side filter.
        if (c.player.side == PlayerSide.Neutral)
            return false;
        if (targetSide == ActionTargetSide.Ally && c.player.side != player.side)
            return false;
        if (targetSide == ActionTargetSide.Enemy && c.player.side == player.side)
            return false;

        // A missing or empty class list accepts every creature; otherwise the creature's className
        // must equal that of one listed entry.
        if (targetTypes != null && targetTypes.Length > 0)
        {
            for (int i = 0; i < targetTypes.Length; i++)
            {
                if (c.creature.metadata.className == targetTypes[i].className)
                    return true;
            }
            return false;
        }
        return true;
    }
}
