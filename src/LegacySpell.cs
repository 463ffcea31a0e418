/// <summary>
/// Checks a spell target against the configured target type, with no range limit. A free tile needs
/// the FreeTile flag and AnyCreature accepts any creature. The Ally and Enemy flags compare the
/// creature's player with the spell's player and match nothing when that player is null. Spells of
/// this kind always require a chosen target.
/// </summary>
public abstract class LegacySpell : Spell
{
    public ActionTargetType targetType;

    public override ActionTargetType GetTargetType()
    {
        return targetType;
    }
    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        CreatureStack stack = target.creature;
        // Таргет - свободная клетка.
        if (stack == null)
        {
            if ((targetType & ActionTargetType.FreeTile) != 0 && target.IsFreeFor(null))
                return ActionTargetCheckInfo.Action;
            return ActionTargetCheckInfo.None;
        }
        // Таргет - любое существо.
        if (targetType == ActionTargetType.AnyCreature)
            return ActionTargetCheckInfo.Action;

        // Таргет - союзник.
        if ((player != null) && (player == stack.player) && ((targetType & ActionTargetType.Ally) != 0))
            return ActionTargetCheckInfo.Action;

        // Таргет - враг.
        if ((player != null) && (player != stack.player) && ((targetType & ActionTargetType.Enemy) != 0))
            return ActionTargetCheckInfo.Action;

        return ActionTargetCheckInfo.None;
    }
    public override bool RequiresTargeting()
    {
        return true;
    }
}
