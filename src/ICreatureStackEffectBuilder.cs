/// <summary>
/// Makes an effect for a creature stack: the effect itself, shared by all its sources, and a
/// cookie for each application of it (null when the effect needs none).
/// </summary>
public interface ICreatureStackEffectBuilder
{
	bool CanAffect(CreatureStack stack);

	CreatureStackEffect CreateEffect();

	CreatureStackEffectCookie CreateEffectCookie();
}
