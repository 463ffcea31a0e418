/// <summary>
/// Adds every configured effect to the creature on the target tile for the casting player. The
/// count is the owner's stack size, or 1 without an owner; an empty tile or empty list does
/// nothing.
/// </summary>
public class BuffSpell : LegacySpell
{
    public CreatureStackEffectBuilder[] effects;

    protected override void Apply(FieldTile target)
    {
        var targetStack = targetTile.creature;
        if (targetStack == null)
            return;

        if (effects == null || effects.Length == 0)
            return;

        for (int i = 0; i < effects.Length; i++)
            SingletonBehaviour<BattleScene>.current.AddEffect(effects[i], player, targetStack, owner ? owner.count : 1);
    }
}
