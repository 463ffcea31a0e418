/*
 * A melee attack whose hit first removes half of the target's total hit points as raw damage, at
 * least 1, before the usual melee damage and effects. For example, 25 total hit points gives 12.
 * The damage preview reports that same fixed value.
 */
using UnityEngine;

public class ActionMeleeHalf : ActionMelee
{
    public GameObject customIndicator;

    protected override void Apply(FieldTile target)
    {
        int damage = Mathf.Max(1, target.creature.totalHitPoints/2);
        target.creature.TakeRawDamage(owner, this, damage, true, true, animationSequence, customIndicator);

        base.Apply(target);
    }

    public override float GetAverageDamage(CreatureStack enemy)
    {
        return enemy.totalHitPoints*0.5f;
    }

    public override DamageInput GetDamageInput(FieldTile target)
    {
        var value = target.creature ? Mathf.Max(1, target.creature.totalHitPoints/2) : 0;
        return new DamageInput
        {
            damageFactor = 1f,
            maxValue = value,
            minValue = value,
            type = ActionDamageType.Raw
        };
    }
}
