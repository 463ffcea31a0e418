/*
 * When the spell wakes, adds a bonus scaled by Leadership to the inherited damage range and makes
 * untyped damage magical.
 */
using Braveland.GameData;
using UnityEngine;

public class FireRainSpell : RandomTargetSpell
{
    public float minDamageFactor;
    public float maxDamageFactor;

    protected override void Awake()
    {
        base.Awake();

        int leadership = Save.Current.Player.GetAttributeValue(PlayerAttribute.Leadership);
        if (damage.type == ActionDamageType.None)
            damage.type = ActionDamageType.Magical;
        // The bonus adds to the configured values; for example, minValue 5 with factor 0.5 and
        // Leadership 9 becomes 5 + floor(4.5) = 9.
        damage.minValue += Mathf.FloorToInt(minDamageFactor * leadership);
        damage.maxValue += Mathf.FloorToInt(maxDamageFactor * leadership);
    }
}
