/// <summary>
/// A melee attack that, at the start of each use, looks for an owner effect whose id equals
/// effectId. If one is found, it plays effectedAnimation instead of the usual animation. Damage and
/// effects stay the same.
/// </summary>
public class ActionMeleeEffected : ActionMelee
{
    public string effectId;
    public AnimationBase effectedAnimation;
    private bool _effected;

    protected override void StartAction(FieldTile target)
    {
        _effected = false;
        var statusEffects = owner.effects;
        if (statusEffects != null)
        {
            for (int i = 0, _i = statusEffects.Count; i < _i; i++)
            {
                if (statusEffects[i].id == effectId)
                {
                    _effected = true;
                    break;
                }
            }
        }

        base.StartAction(target);
    }

    protected override IAnimation ResolveAnimation()
    {
        return _effected ? AnimationBase.GetAnimation(effectedAnimation) : base.ResolveAnimation();
    }
}
