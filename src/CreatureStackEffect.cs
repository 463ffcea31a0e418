/*
 * Defines the base types for effects on a creature stack. CreatureStackEffect declares the hooks
 * the battle code calls: attribute changes, action and damage interception, turn callbacks and
 * visuals. CreatureStackEffect<T> stores typed cookies, calls Activate when the first cookie is
 * added and Deactivate when the last one is removed, and merges the cookies' indications.
 * CreatureStackEffect<T1, T2> adds a reference to the builder that supplies the default id and the
 * visualization.
 */
using System.Collections.Generic;
using System.Collections;
using RalteNex;

/// <summary>
/// Display data for an effect's icon and text. The default iconScale here is 1, while the builders
/// shown default to 0.5.
/// </summary>
public class CreatureStackEffectDescription
{
    public PPSpriteBundle iconBundle;
    public string iconSprite;
    public string title;
    public string text;
    public float iconScale = 1f;
}

public abstract class CreatureStackEffect
{
    public CreatureStackEffect()
    {
    }

    /// <summary>
    /// Must be set before Activate or Deactivate run, since the default versions dereference it.
    /// </summary>
    public CreatureStack target;

    public abstract string id { get; }

    public bool activateBeforeTurn { get; set; }

    public abstract bool isActive { get; }

    public CreatureStackEffectFlags flags { get; set; }

    public abstract CreatureStackEffectType type { get; }

    public virtual bool hasDescription
    {
        get { return false; }
    }

    public virtual CreatureStackEffectDescription GetDescription()
    {
        return null;
    }

    /// <summary>
    /// The cookie methods are no-ops here; CreatureStackEffect&lt;T&gt; gives them their real
    /// behaviour.
    /// </summary>
    public virtual void AddCookie(CreatureStackEffectCookie cookie) { }

    public virtual void RemoveCookie(CreatureStackEffectCookie cookie) { }

    public virtual void FillCookies(List<CreatureStackEffectCookie> cookieList) { }

    public virtual void Clean()
    {
    }

    public virtual void Affect(CreatureAttributes attributes)
    {
    }

    public virtual void BeforeSendAction(ActionBase action, CreatureStack target, ref ActionState state) { }

    public virtual void BeforeReceiveAction(CreatureStack source, ActionBase action, ref ActionState state) { }

    public virtual void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage) { }

    public virtual void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ref int value) { }

    public virtual void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage) { }

    public virtual void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ref int value) { }

    public virtual void OnDamageDealt(ActionBase action, CreatureStack target, int value, bool critical, AnimationSequence animationSequence) { }

    public virtual void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence) { }

    public virtual void OnActionAnimationStart(ActionBase action, AnimationSequence animationSequence) { }

    public virtual IEnumerator OnBeforeNewTurn(AnimationSequence animationSequence)
    {
        return null;
    }

    public virtual IEnumerator OnNewTurn(AnimationSequence animationSequence)
    {
        return null;
    }

    /// <summary>
    /// By default marks the target's attributes dirty. Effects whose cookies mark dirtiness
    /// themselves, or that don't touch attributes, override this with an empty body.
    /// </summary>
    public virtual void Activate()
    {
        target.SetAttributesDirty();
    }

    public virtual void Deactivate()
    {
        target.SetAttributesDirty();
    }

    public virtual CreatureStackEffectVisual GetVisualization()
    {
        return null;
    }

    public abstract CreatureStackEffectIndication GetIndication();
}

public abstract class CreatureStackEffect<T> : CreatureStackEffect where T : CreatureStackEffectCookie
{
    /// <summary>
    /// Kept in insertion order; Affect and GetIndication in the subclasses rely on this order.
    /// </summary>
    protected readonly List<T> cookies = new List<T>(2);

    public override bool isActive
    {
        get { return cookies.Count > 0; }
    }

    public override void AddCookie(CreatureStackEffectCookie cookie)
    {
        if (cookie == null)
        {
            throw new System.ArgumentNullException("cookie");
        }
        // Assigned before OnAdded because cumulative cookies reach the stack through effect.target
        // there. On the first cookie, Activate runs before OnAdded.
        cookie.effect = this;
        // A cookie of the wrong type throws InvalidCastException here, after its effect field has
        // already been set.
        cookies.Add((T)cookie);
        if (cookies.Count == 1)
        {
            Activate();
        }
        cookie.OnAdded();
    }

    public override void RemoveCookie(CreatureStackEffectCookie cookie)
    {
        if (cookie == null)
        {
            return;
        }
        // A cookie that is not in the list is ignored. OnRemoved runs before effect is cleared
        // because cookies use effect.target in it.
        if (cookies.Remove((T)cookie))
        {
            cookie.OnRemoved();
            cookie.effect = null;
            if (cookies.Count == 0)
            {
                Deactivate();
            }
        }
    }

    public override void FillCookies(List<CreatureStackEffectCookie> cookieList)
    {
        for (int i = 0; i < cookies.Count; i++)
        {
            cookieList.Add(cookies[i]);
        }
    }

    /// <summary>
    /// Returns early when empty so that Deactivate is not called on an effect that is already
    /// inactive. Otherwise every cookie gets OnRemoved, and Deactivate runs once after the list is
    /// cleared.
    /// </summary>
    public override void Clean()
    {
        if (cookies.Count == 0)
        {
            return;
        }

        foreach (var cookie in cookies)
        {
            cookie.OnRemoved();
            cookie.effect = null;
        }
        cookies.Clear();
        Deactivate();
    }

    public override CreatureStackEffectIndication GetIndication()
    {
        var result = CreatureStackEffectIndication.None;
        // Scans newest first, ignoring None. The first indication found is kept, and any different
        // one turns the result into Both: Positive, None, Negative gives Both, Positive and
        // Positive give Positive, and an empty list gives None.
        for (int i = cookies.Count - 1; i >= 0; i--)
        {
            var indication = cookies[i].indication;
            if (indication == CreatureStackEffectIndication.None)
            {
                continue;
            }
            if (result == CreatureStackEffectIndication.None)
            {
                result = indication;
            }
            else if (result != indication)
            {
                result = CreatureStackEffectIndication.Both;
                break;
            }
        }
        return result;
    }
}

public abstract class CreatureStackEffect<T1, T2> : CreatureStackEffect<T2> where T1 : CreatureStackEffectBuilder where T2 : CreatureStackEffectCookie
{
    protected readonly T1 builder;

    public CreatureStackEffect(T1 builder)
    {
        this.builder = builder;
    }

    /// <summary>
    /// The default id is the raw className; most subclasses override this with a fallback constant.
    /// </summary>
    public override string id
    {
        get { return builder.className; }
    }

    public override CreatureStackEffectVisual GetVisualization()
    {
        // Returns null when there is no builder.
        return builder != null ? builder.visualization : null;
    }
}
