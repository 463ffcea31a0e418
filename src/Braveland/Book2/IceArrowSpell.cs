/*
 * Leadership-scaled base damage is built once in Awake. Each cast applies it with a wisdom
 * multiplier read at cast time, then adds the optional effect for one unit of duration.
 */
using Braveland.GameData;
using UnityEngine;

namespace Braveland.Book2 {
  /// <summary>
  /// Damage spell that also applies an effect to the target.
  /// </summary>
  public class IceArrowSpell : LegacySpell {
    public float minDamageFactor;
    public float maxDamageFactor;
    public float wisdomBonus;
    public CreatureStackEffectBuilder effect;

    private ActionDamage _cachedDamage;
    
    protected override void Awake() {
      base.Awake();
      int leadership = GameData.Player.Current.GetAttributeValue(PlayerAttribute.Leadership);
      // Only leadership is included here; wisdom is applied later as the damage multiplier, so
      // changes to it after Awake still take effect.
      _cachedDamage = new ActionDamage {
        type = ActionDamageType.Magical,
        minValue = Mathf.FloorToInt(minDamageFactor * leadership),
        maxValue = Mathf.FloorToInt(maxDamageFactor * leadership)
      };
    }

    protected override void Apply(FieldTile target) {
      // The creature is read from targetTile, not from the target argument; an empty tile ends the
      // cast.
      CreatureStack c = targetTile.creature;
      if (c == null)
        return;
      // Multiplier = 1 + wisdomBonus × wisdom; for example wisdom 4 with bonus 0.25 doubles the
      // cached damage.
      c.TakeActionDamage(null, this, _cachedDamage, 1 + wisdomBonus * GameData.Player.Current.GetAttributeValue(PlayerAttribute.Wisdom), animationSequence);
      if (effect) {
        SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, c, 1);
      }
    }

    /// <summary>
    /// The preview comes from the cached damage alone, without the wisdom multiplier used in Apply.
    /// </summary>
    public override DamageInput GetDamageInput(FieldTile target) {
      return _cachedDamage.CreateDamageInput();
    }
  }
}
