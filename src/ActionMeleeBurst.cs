/*
 * A melee attack that counts its uses and, on every hitsTilBurst-th use, switches to
 * burstAnimation and burstDamage. StartAction advances the counter and sets the burst flag before
 * the base start runs. ResolveAnimation and Apply then read that flag. Each extra effect is rolled
 * against its success percent and added to the target through the battle scene.
 */
using UnityEngine;

public class ActionMeleeBurst : ActionMelee
{
    public int hitsTilBurst;
    public AnimationBase burstAnimation;
    public ActionDamage burstDamage;

    private int _hits;
    private bool _burst;

    protected override void StartAction(FieldTile target)
    {
        _burst = false;

        if (hitsTilBurst > 0)
        {
            ++_hits;
            if (_hits >= hitsTilBurst)
            {
                // Subtracting instead of resetting to zero keeps the cycle going: with
                // hitsTilBurst 3, uses 3, 6 and 9 burst.
                _hits -= hitsTilBurst;
                _burst = true;
            }
        }

        base.StartAction(target);
    }

    protected override IAnimation ResolveAnimation()
    {
        return _burst ? AnimationBase.GetAnimation(burstAnimation) : base.ResolveAnimation();
    }

    protected override void Apply(FieldTile target)
    {
        var dmg = !_burst ? damage : burstDamage;
        if (dmg.maxValue > 0)
            targetTile.creature.TakeActionDamage(owner, this, dmg, 1f, animationSequence);

        if (effects != null && effects.Length > 0)
        {
            foreach (var effect in effects)
            {
                if (effect.successPercent <= 0)
                    continue;
                // A successPercent of 100 or more always applies. Below that, Random.value * 100
                // must not exceed it, so a value of 30 succeeds about 30% of the time.
                if (effect.successPercent < 100 && Random.value*100f > effect.successPercent)
                    continue;
                SingletonBehaviour<BattleScene>.current.AddEffect(effect.effect, player, targetTile.creature, owner ? owner.count : 1);
            }
        }
    }

    public override DamageInput GetDamageInput(FieldTile target)
    {
        if (hitsTilBurst == 0 || _hits < hitsTilBurst)
        {
            return damage.CreateDamageInput(1f);
        }
        return burstDamage.CreateDamageInput(1f);
    }

    public override float GetAverageDamage(CreatureStack enemy)
    {
        if (hitsTilBurst == 0 || _hits < hitsTilBurst)
        {
            return base.GetAverageDamage(enemy);
        }

        var data = CreatureStack.CalculateDamageData(enemy, owner, this, burstDamage, 1f);
        var avg = 0.5f*(data.minValue + data.maxValue);
        return (1f + burstDamage.criticalPercent*0.01f*0.5f*1f)*avg;
    }
}
