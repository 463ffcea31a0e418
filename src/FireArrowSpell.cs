/*
 * Deals magical damage to the creature on the target tile. The damage is scaled by the current
 * save's Leadership attribute, read once when the spell wakes, and the result is passed to the
 * achievement helper.
 */
using Braveland;
using Braveland.GameData;
using UnityEngine;

public class FireArrowSpell : LegacySpell
{
    public float minDamageFactor;
    public float maxDamageFactor;
    ActionDamage _cachedDamage;

    protected override void Awake()
    {
        base.Awake();

        int leadership = Save.Current.Player.GetAttributeValue(PlayerAttribute.Leadership);
        // Example: minDamageFactor 1.5 and Leadership 7 give floor(10.5) = 10. criticalPercent is
        // left at 0.
        _cachedDamage = new ActionDamage()
        {
            type = ActionDamageType.Magical,
            minValue = Mathf.FloorToInt(minDamageFactor * leadership),
            maxValue = Mathf.FloorToInt(maxDamageFactor * leadership)
        };
    }

    protected override void Apply(FieldTile target)
    {
        CreatureStack targetStack = targetTile.creature;
        if (targetStack == null)
            return;

        var damageData = targetStack.TakeActionDamage(null, this, _cachedDamage, 1.0f, animationSequence);
        AchievementHelper.FireArrowDamage(damageData);
    }
    public override DamageInput GetDamageInput(FieldTile target)
    {
        // The preview uses the same cached values as the actual hit.
        return _cachedDamage.CreateDamageInput();
    }
}
