/*
 * A melee attack that can frighten the target into stepping away after the hit. Fear applies only
 * to a living target of level 2 or lower, with chance fearProbability. ApplyFear marks the target
 * in its per-action data, so it is feared once per action and will not retaliate. It then queues a
 * move to the first neighbouring tile that is free and passable and is not next to the attacker.
 * On success, a fear animation plays and an indicator is placed above the creature.
 */
using RalteNex;
using UnityEngine;

public class ActionMeleeFear : ActionMelee
{
    public AnimationBase fearAnimation;
    public FieldTileIndicator fearIndicator;
    public float fearProbability = .5f;

    public const string FearedKey = "IsFeared";

    public static bool ApplyFear(CreatureStack target, CreatureStack source)
    {
        if (!target || target.isDead)
            return false;

        if (target.perActionData.ContainsKey(FearedKey))
            return false;
        target.perActionData[FearedKey] = Utilities.DummyValue; // to prevent multiple chains of feared action

        target.perActionData["DontRetaliate"] = Utilities.DummyValue;

        var attributes = target.GetEffectiveAttributes();
        // A target with no effective speed still counts as feared and skips retaliation, but it is
        // not moved.
        if (attributes.effectiveSpeed <= 0)
            return true;

        foreach (var tile in target.tile)
        {
            if (!tile.isPassableThrough || !tile.IsFreeForCreature(target.creature))
                continue;

            if (source)
            {
                var moveExclude = false;
                foreach (var neighbour in tile)
                {
                    if (neighbour.creature == source)
                    {
                        moveExclude = true;
                        break;
                    }
                }
                if (moveExclude)
                    continue;
            }

            // A move is queued only for the first tile that fits. If none fits, the target stays
            // put and true is still returned.
            SingletonBehaviour<BattleScene>.current.AddMoveStackAction(target, tile, false);
            break;
        }

        return true;
    }

    protected override void Apply(FieldTile target)
    {
        base.Apply(target);

        var creature = target.creature;

        if (!creature || creature.isDead || creature.creature.metadata.level > 2) // not much sense to scare off big guys
            return;

        // Fear triggers when the roll is below fearProbability, so the chance is fearProbability.
        if (Random.value >= fearProbability)
            return;

        if (!ApplyFear(target.creature, owner))
            return;

        var fearAnimation = AnimationBase.GetAnimation(this.fearAnimation);
        if (fearAnimation)
            animationSequence.Play(fearAnimation, owner, target);

        if (fearIndicator)
        {
            var indicator = (FieldTileIndicator) Instantiate(fearIndicator);
            target.AddIndicator(indicator, creature.creature.visualHeight);
        }
    }
}
