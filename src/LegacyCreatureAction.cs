/// <summary>
/// Checks a target tile for creature actions against the configured target type and range. With an
/// owner, tiles whose distance from the owner's tile lies outside rangeMin to range give None; for
/// example, rangeMin 2 and range 4 reject distances 1 and 5 and accept 2 to 4. A free tile gives
/// Action when the FreeTile flag is set, or Hint when rangeMin is positive and range is not -1. A
/// creature gives Action for AnyCreature, or when the Ally or Enemy flag matches its player against
/// the owner's. Without an owner, only AnyCreature matches creatures.
/// </summary>
public abstract class LegacyCreatureAction : CreatureAction
{
    public ActionTargetType targetType;
    public int rangeMin; //  Минимальная дальность применения действия, 0 - нет предела.
    public int range = -1;   //  Максимальная дальность применения действия, -1 - нет предела.

    public override ActionTargetType GetTargetType()
    {
        return targetType;
    }
    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        CreatureStack stack = target.creature;
        BattlePlayer targetPlayer = null;
        if (owner != null)
        {
            targetPlayer = owner.player;

            if (range >= 0 || rangeMin > 0)
            {
                int dift = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY);
                if ((dift < rangeMin) || (range >= 0 && dift > range))
                    return ActionTargetCheckInfo.None;
            }
        }
        // Таргет - свободная клетка.
        if (stack == null)
        {
            if ((targetType & ActionTargetType.FreeTile) != 0 && target.IsFreeFor(null))
                return ActionTargetCheckInfo.Action;
            else if (rangeMin > 0 && range != -1 && target.IsFreeFor(null)) //Если минимальной дистанции еще не достигли перед созданием ActionArrow, но тайл доступен, то возвращаем подсказку
                return ActionTargetCheckInfo.Hint;
            return ActionTargetCheckInfo.None;
        }
        // Тартет - любое существо.
        if (targetType == ActionTargetType.AnyCreature)
            return ActionTargetCheckInfo.Action;

        // Таргет - союзник.
        if ((targetPlayer != null) && (targetPlayer == stack.player) && ((targetType & ActionTargetType.Ally) != 0))
            return ActionTargetCheckInfo.Action;

        // Таргет - враг.
        if ((targetPlayer != null) && (targetPlayer != stack.player) && ((targetType & ActionTargetType.Enemy) != 0))
            return ActionTargetCheckInfo.Action;

        return ActionTargetCheckInfo.None;
    }
}
