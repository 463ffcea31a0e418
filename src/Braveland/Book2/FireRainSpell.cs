/*
 * Fire rain whose damage grows with the saved player's leadership and wisdom; the bonus is added
 * once in Awake, and an unset damage type becomes magical.
 */
using System;
using Braveland.GameData;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Braveland.Book2 {
  public class FireRainSpell : RandomTargetSpell {
    public float minDamageFactor;
    public float maxDamageFactor;
    public float wisdomBonus;

    protected override void Awake() {
      base.Awake();
      int leadership = Save.Current.Player.GetAttributeValue(PlayerAttribute.Leadership);
      int wisdom = Save.Current.Player.GetAttributeValue(PlayerAttribute.Wisdom);
      if (damage.type == ActionDamageType.None)
        damage.type = ActionDamageType.Magical;
      // Bonus = floor(factor × leadership × (1 + wisdomBonus × wisdom)); for example 0.5 × 10 × (1
      // + 0.1 × 2) = 6 is added to the minimum.
      damage.minValue += Mathf.FloorToInt(minDamageFactor * leadership * (1F + wisdomBonus * wisdom));
      damage.maxValue += Mathf.FloorToInt(maxDamageFactor * leadership * (1F + wisdomBonus * wisdom));
    }
  }
}
