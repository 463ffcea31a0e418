/*
 * Component base for effect definitions. A subclass supplies CreateEffect for the per-stack effect
 * and CreateEffectCookie for each application, and CanAffect allows every stack unless overridden.
 */
using UnityEngine;

public abstract class CreatureStackEffectBuilder : MonoBehaviour, ICreatureStackEffectBuilder
{
    public string className;

    public CreatureStackEffectVisual visualization;

    public abstract CreatureStackEffect CreateEffect();

    public abstract CreatureStackEffectCookie CreateEffectCookie();

    public virtual bool CanAffect(CreatureStack stack)
    {
        return true;
    }
}
