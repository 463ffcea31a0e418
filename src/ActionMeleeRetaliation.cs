/// <summary>
/// A melee attack that provokes retaliation only from creatures of level minRetaliationLevel or
/// higher.
/// </summary>
public class ActionMeleeRetaliation : ActionMelee
{
    public int minRetaliationLevel;

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return base.CanProvokeRetaliation(retaliator) && retaliator.creature.metadata.level >= minRetaliationLevel;
    }
}
