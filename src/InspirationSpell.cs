using UnityEngine;

/// <summary>
/// A spell that applies action effects to all its targets, each with its success chance,
/// and counts the units that were affected.
/// </summary>
public class InspirationSpell : AllTargetSpell
{
    private int unitsAffected;

    protected override void StartAction(FieldTile target)
    {
        base.StartAction(target);
        // The counter is reset after base.StartAction so that every cast reports only its own
        // inspired units.
        unitsAffected = 0;
    }

    protected override void FinishAction()
    {
        // The count is reported before base.FinishAction runs, and only after every target has
        // been processed.
        Braveland.AchievementHelper.UnitsInspired(unitsAffected);
        base.FinishAction();
    }

    protected override void Apply(FieldTile target)
    {
        if (target == null || target.creature == null)
            return;
        if (damage.maxValue > 0)
            target.creature.TakeActionDamage(owner, this, damage, 1, animationSequence);
        if (effects == null || effects.Length <= 0)
            return;
        foreach (ActionEffect effect in effects)
        {
            if (effect.successPercent <= 0)
                continue;
            // The effect is rolled per target and per effect. A 100% or higher chance skips the
            // roll. A 30% chance fails whenever Random.value * 100 comes out above 30.
            if (effect.successPercent < 100 && Random.value * 100f > (double)effect.successPercent)
                continue;
            // This counts each effect that lands, not each unit. One creature that gets two
            // effects adds 2.
            ++unitsAffected;
            // The effect count is the owner's stack count, or 1 when there is no owner, for
            // example when the spell comes from an item.
            SingletonBehaviour<BattleScene>.current.AddEffect(effect.effect, player, target.creature, owner != null ? owner.count : 1);
        }
    }
}
