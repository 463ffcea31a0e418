/// <summary>
/// One application of an effect. AddCookie attaches it to a CreatureStackEffect and sets its effect
/// field before calling OnAdded. count starts at 1, and IsOver returns true unless overridden. The
/// cumulative subclass marks the target stack's attributes dirty whenever a cookie is added or
/// removed, so effect and its target must be set at those calls.
/// </summary>
public abstract class CreatureStackEffectCookie
{
    public CreatureStackEffectCookie()
    {
    }

    public int count = 1;
    public CreatureStackEffectIndication indication;
    public CreatureStackEffect effect;
    public BattlePlayer player;
    public int roundProcessed;

    public abstract string id { get; }

    public virtual bool IsOver()
    {
        return true;
    }

    public virtual void OnAdded()
    {
    }

    public virtual void OnRemoved()
    {
    }

    public virtual void OnNewTurn()
    {
    }
}

public abstract class CumulativeCreatureStackEffectCookie : CreatureStackEffectCookie
{
    public override void OnAdded()
    {
        effect.target.SetAttributesDirty();
    }

    public override void OnRemoved()
    {
        effect.target.SetAttributesDirty();
    }
}
