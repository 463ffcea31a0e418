/*
 * Heals, or revives, the creature on the targeted tile by an amount scaled from the current
 * player's leadership and wisdom; empty tiles and dead stacks are ignored.
 */
using System;
using Braveland.GameData;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Braveland.Book2 {
  public class HealSpell : TargetedSpell {
    public float minHealFactor;
    public float maxHealFactor;
    public float wisdomBonus;

    protected override void Apply(FieldTile target) {
      CreatureStack creature = target.creature;
      if (!creature || creature.isDead)
        return;

      GameData.Player player = GameData.Player.Current;
      int leadership = player.GetAttributeValue(PlayerAttribute.Leadership);
      int wisdom = player.GetAttributeValue(PlayerAttribute.Wisdom);
      // A random factor is drawn between the two bounds each cast; for example 1.5 × leadership 10
      // × (1 + 3 × 0.1) = 19.5, floored to 19.
      int healing = Mathf.FloorToInt(Random.Range(minHealFactor, maxHealFactor) * leadership * (1F + wisdom * wisdomBonus));
      // Healing is applied in Resurrect mode, with no source stack and this spell as the cause.
      creature.TakeHealing(null, this, healing, CreatureStackHealing.Resurrect, animationSequence);
    }
  }
}
