/*
 * Dispels a living creature on the targeted tile by removing the effects cast on it through the
 * current battle scene.
 */
using UnityEngine;

namespace Braveland.Book2 {
  public class DispellSpell: TargetedSpell {
    protected override void Apply(FieldTile target) {
      CreatureStack creature = target.creature;
      if (!creature || creature.isDead)
        return;

      SingletonBehaviour<BattleScene>.current.RemoveCastedEffects(creature);
    }
  }
}
