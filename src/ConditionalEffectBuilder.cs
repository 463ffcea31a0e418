/// <summary>
/// Abstract builder that hands effect and cookie creation to the builder held in its effect field.
/// CanAffect is false when that field is unset, but CreateEffect and CreateEffectCookie call it
/// without that check.
/// </summary>
public abstract class ConditionalEffectBuilder : CreatureStackEffectBuilder
{
    public CreatureStackEffectBuilder effect;

    public override bool CanAffect(CreatureStack stack)
    {
        return effect && effect.CanAffect(stack);
    }

    public override CreatureStackEffect CreateEffect()
    {
        return effect.CreateEffect();
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return effect.CreateEffectCookie();
    }
}
