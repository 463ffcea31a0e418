/*
 * Lets a creature charge a linked ranged action. Apply passes this builder to the battle scene's
 * AddEffect and stores the returned effect in the ranged action's charge field. While that charge
 * is set, this action is unavailable, so it cannot be charged again until the charge is cleared.
 * The effects built here are always active, count as positive mechanics, carry the configured
 * visual and can affect only the owner.
 */
using UnityEngine;

public class ActionCharge : LegacyCreatureAction, ICreatureStackEffectBuilder
{
    public ActionRangedCharged chargedAction;
    public CreatureStackEffectVisual visualization;

    private class Effect : CreatureStackEffect
    {
        public CreatureStackEffectVisual visual;

        public override string id { get { return null; } }
        public override bool isActive { get { return true; } }
        public override CreatureStackEffectType type { get { return CreatureStackEffectType.Mechanics; } }

        public override CreatureStackEffectIndication GetIndication()
        {
            return CreatureStackEffectIndication.Positive;
        }

        public override CreatureStackEffectVisual GetVisualization()
        {
            return visual;
        }
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    protected override void Apply(FieldTile target)
    {
        var creature = targetTile.creature;
        if (creature == null)
            return;

        var scene = SingletonBehaviour<BattleScene>.current;
        // The owner's count is passed as the count argument of the effect.
        chargedAction.charge = scene.AddEffect(this, player, creature, owner.count);
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        from = owner != null ? owner.tile : null;
        return 0;
    }

    public override bool IsAvailable()
    {
        return chargedAction.charge == null && base.IsAvailable();
    }

    public CreatureStackEffect CreateEffect()
    {
        return new Effect { visual = visualization };
    }

    public CreatureStackEffectCookie CreateEffectCookie()
    {
        return null;
    }

    public bool CanAffect(CreatureStack target)
    {
        // Only the owner qualifies, whatever tile was targeted.
        return target == owner;
    }
}
