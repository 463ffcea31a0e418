/*
 * Defines the damage and effect settings that actions carry, helpers that roll and apply effects,
 * and the charge and cooldown bookkeeping for creature actions. An effect is either rolled and
 * added at once through TryApply, or split with PreAnimate, which rolls and plays the apply
 * animation early and returns data whose Apply adds the effect later. CreatureAction counts
 * charges in Consume, ticks cooldowns in NewTurn, and combines both with silence in IsAvailable.
 */
using Braveland;
using LitJson;
using UnityEngine;
using RalteNex;

#region Structures used in subclasses

[System.Serializable]
public struct ActionDamage
{
    public ActionDamageType type;
    public int minValue;
    public int maxValue;
    public int criticalPercent;

    /// <summary>
    /// The produced input always allows critical hits; damageFactor defaults to 1 for an unscaled
    /// hit.
    /// </summary>
    public DamageInput CreateDamageInput(float damageFactor = 1.0f)
    {
        return new DamageInput()
        {
            type = type,
            minValue = minValue,
            maxValue = maxValue,
            criticalPercent = criticalPercent,
            criticalAllowed = true,
            damageFactor = damageFactor
        };
    }
}
[System.Serializable]
public struct ActionEffect
{
    [Range(0, 100)] public int failurePercent;

    public CreatureStackEffectBuilder effect;
    public AnimationBase applyAnimation;

    /// <summary>
    /// Example: failurePercent 30 gives successPercent 70, which the extension methods use as the
    /// roll threshold.
    /// </summary>
    public int successPercent
    {
        get { return 100 - failurePercent; }
    }
}
/// <summary>
/// A default instance has apply false, so Apply returns null. PreAnimate produces these to separate
/// the roll and animation from adding the effect.
/// </summary>
public struct ActionEffectApplyData
{
    public bool apply;
    public CreatureStackEffectBuilder effect;

    public CreatureStackEffect Apply(BattlePlayer player, CreatureStack target, int count)
    {
        if (!apply)
            return null;

        return SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, target, count);
    }
}
#endregion

#region CreatureActionExtensions
public static class CreatureActionExtensions
{
    public static void Apply(this ActionEffect[] e, BattlePlayer player, CreatureStack target, int count, AnimationSequence animationSequence)
    {
        if (e == null)
            return;
        
        // Each entry rolls on its own, so some effects can land while others fail.
        for (int j = 0; j < e.Length; j++)
        {
            CreatureStackEffect _;
            TryApply(e[j], player, target, count, animationSequence, out _);
        }
    }
    public static void Apply(this ActionEffectApplyData[] e, BattlePlayer player, CreatureStack target, int count)
    {
        if (e == null)
            return;

        for (int j = 0; j < e.Length; j++)
            e[j].Apply(player, target, count);
    }
    public static CreatureStackEffect Apply(this ActionEffect e, BattlePlayer player, CreatureStack target, int count, AnimationSequence animationSequence)
    {
        CreatureStackEffect result;
        TryApply(e, player, target, count, animationSequence, out result);
        return result;
    }
    public static ActionEffectApplyData PreAnimate(this ActionEffect e, CreatureStack target, AnimationSequence animationSequence)
    {
        // A null effect passes the CanAffect test. The roll fails when Random.value × 100 exceeds
        // successPercent: at 70, values above 0.7 fail, about 30 percent of the time. At 100 no
        // roll is made.
        if ((e.effect && !e.effect.CanAffect(target)) ||
            (e.successPercent <= 0) || ((e.successPercent < 100) && (Random.value * 100.0f > e.successPercent)))
        {
            return new ActionEffectApplyData();
        }
        // The animation plays here, before any effect exists; ApplyUnconditionally only animates
        // after AddEffect succeeds.
        if (animationSequence != null && e.applyAnimation)
        {
            var animation = AnimationBase.GetAnimation(e.applyAnimation);
            animationSequence.Play(animation, target, target.tile);
        }
        return new ActionEffectApplyData() {
            apply = true,
            effect = e.effect
        };
    }
    public static ActionEffectApplyData[] PreAnimate(this ActionEffect[] e, CreatureStack target, AnimationSequence animationSequence)
    {
        if (e == null || e.Length == 0)
            return null;

        ActionEffectApplyData[] result = new ActionEffectApplyData[e.Length];
        for (int i = 0; i < e.Length; i++)
            result[i] = e[i].PreAnimate(target, animationSequence);

        return result;
    }
    public static bool TryApply(this ActionEffect e, BattlePlayer player, CreatureStack target, int count, AnimationSequence animationSequence, out CreatureStackEffect effect)
    {
        // This is the same roll as PreAnimate. On success the result depends on
        // ApplyUnconditionally, so a null effect, a null target or a count of zero still returns
        // false.
        if ((e.effect && !e.effect.CanAffect(target)) ||
            (e.successPercent <= 0) || ((e.successPercent < 100) && (Random.value * 100.0f > e.successPercent)))
        {
            effect = null;
            return false;
        }
        return (effect = ApplyUnconditionally(e, player, target, count, animationSequence)) != null;
    }
    public static CreatureStackEffect ApplyUnconditionally(this ActionEffect e, BattlePlayer player, CreatureStack target, int count, AnimationSequence animationSequence)
    {
        if (!e.effect || target == null || count <= 0)
            return null;

        var result = SingletonBehaviour<BattleScene>.current.AddEffect(e.effect, player, target, count);
        // AddEffect may return null; in that case no apply animation plays.
        if (result == null)
            return null;

        if (animationSequence != null && e.applyAnimation)
        {
            var animation = AnimationBase.GetAnimation(e.applyAnimation);
            animationSequence.Play(animation, target, target.tile);
        }
        return result;
    }
}
#endregion

public abstract class CreatureAction : AnimatedActionBase
{
    public int charges;
    public int initialCooldown;
    public int cooldown;
    /// <summary>
    /// Consume returns this to tell the caller whether using the action ends the turn.
    /// </summary>
    public bool consumeTurn = true;

    public int cooldownTurnsLeft { get; set; }
    public int chargesUsed { get; set; }
    public float cooldownDelta { get; private set; }  // На сколько изменилась величина после перезарядки.
    public bool shouldNotify { get; set; }
    /// <summary>
    /// True while the countdown started from initialCooldown runs. NewTurn clears it for good once
    /// cooldownTurnsLeft reaches 0; after that, cooldown is the total used by GetCooldown and
    /// IsAvailableInternal.
    /// </summary>
    bool _initialCooldown = true;

    public override bool IsAvailable()
    {
        if (!IsAvailableInternal())
            return false;

        if (owner)
        {
            // Silence blocks every action except the creature's default one.
            if ((this != owner.creature.defaultAction) && owner.GetEffectiveAttributes().custom.Bool("silence"))
                return false;
        }

        return true;
    }
    bool _calcSpecialCooldown;
    public bool WillBeAvailableOnCreatureTurn()
    {
        // With no owner or a waiting owner this is the plain check. Otherwise _calcSpecialCooldown
        // lets IsAvailableInternal count one remaining cooldown turn as already over.
        if (!owner || owner.isWaiting)
            return IsAvailable();

        try
        {
            _calcSpecialCooldown = true;
            return IsAvailable();
        }
        finally
        {
            // The finally block resets the flag even if IsAvailable throws, so later plain checks
            // are not affected.
            _calcSpecialCooldown = false;
        }
    }

    public override bool HasAvailabilityDescription()
    {
        // True only when silence is the sole obstacle: the action is silenced but would otherwise
        // be available.
        return owner && this != owner.creature.defaultAction && owner.GetEffectiveAttributes().custom.Bool("silence") && IsAvailableInternal();
    }
    public override string GetAvailabilityDescription()
    {
        if (owner && this != owner.creature.defaultAction && owner.GetEffectiveAttributes().custom.Bool("silence"))
            return Localization.GetMessage("Actions.SilenceNotAvailable");

        return base.GetAvailabilityDescription();
    }

    public override void Initialize()
    {
        base.Initialize();
        cooldownTurnsLeft = initialCooldown;    // если initialCooldown установлен, то начинаем сразу отсчет времени восстановления
        shouldNotify = false;
    }
    // Применяется при наступлении новой боевой фазы (новый ход падает на текущий хозяин действия), отсчёт оставшегося времени восстановления.
    public override void NewTurn()
    {
        // A silenced non-default action does not tick its countdown, although the switch out of
        // initial-cooldown mode below still runs.
        if (!owner || this == owner.creature.defaultAction || !owner.GetEffectiveAttributes().custom.Bool("silence"))
        {
            if (cooldownTurnsLeft > 0)
            {
                cooldownTurnsLeft--;
                shouldNotify = true;
                // cooldownDelta is the share of the current total recovered this turn; for
                // example, initialCooldown 4 gives 0.25.
                if (_initialCooldown && initialCooldown > 0)
                    cooldownDelta = 1.0f / initialCooldown;
                else if (!_initialCooldown && cooldown > 0)
                    cooldownDelta = 1.0f / cooldown;
                else
                    cooldownDelta = 0.0f;
            }
        }
        // Example: initialCooldown 2 counts 2, 1, 0 over two turns and then switches to regular
        // cooldown mode.
        if (cooldownTurnsLeft == 0)
            _initialCooldown = false;   // После окончания отчета времени восстановления, меняем его тип на обычное время перезарядки
    }
    /// <summary>
    /// Сколько для использования действия имеется оставшихся зарядов.
    /// </summary>
    /// <returns>Положительное число - если действие имеет заряды; -1 - если неограниченное количество.</returns>
    public override int GetChargesLeft()
    {
        // Example: charges 3 with 1 used gives 2. Charges 0 means unlimited and gives -1; overuse
        // is clamped to 0.
        return (charges > 0) ? Mathf.Max(0, charges - chargesUsed) : -1;
    }
    public override float GetCooldown()
    {
        // Returns the remaining share of the active total, or 0 when that total or the remaining
        // count is zero. For example, 1 turn left of cooldown 4 gives 0.25.
        if ((_initialCooldown && (initialCooldown == 0)) ||
            (!_initialCooldown && (cooldown == 0)) ||
            (cooldownTurnsLeft == 0))
        {
            return 0.0f;
        }
        return Mathf.Clamp01((float)cooldownTurnsLeft / (_initialCooldown ? initialCooldown : cooldown));
    }
    public override bool Consume()
    {
        chargesUsed++;
        // GetChargesLeft is -1 for unlimited actions, so they restart the cooldown too. Using the
        // last charge does not restart it, because IsAvailableInternal already refuses an action
        // with no charges left.
        if (GetChargesLeft() != 0 && cooldown > 0)
            cooldownTurnsLeft = cooldown;
        return consumeTurn;
    }
    // Оцениваем средний возможный урон при применении действия рассматриваемой целью (используется AI для оценки своих шансов).
    public override float GetAverageDamage(CreatureStack enemy)
    {
        return 0.0f;
    }

    bool IsAvailableInternal()
    {
        if (isLocked)
            return false;

        if ((charges > 0) && chargesUsed >= charges)   // Ран закончился
            return false;

        // diff 1 is the lookahead from WillBeAvailableOnCreatureTurn. With it, one remaining turn
        // no longer blocks and an initialCooldown of 1 is ignored: cooldownTurnsLeft 1 fails the
        // plain check but passes the lookahead.
        int diff = _calcSpecialCooldown ? 1 : 0;
        if ((_initialCooldown && (initialCooldown > diff)) ||   // Идет откат (использовали заклинание исцеление, идет отчет времени восстановления)
            (!_initialCooldown && (cooldown > 0)))              // Идет перезарядка.
        {
            if (cooldownTurnsLeft > diff)
                return false;
        }
        return true;
    }
}
