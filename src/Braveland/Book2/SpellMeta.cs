/*
 * Spell cost bookkeeping: cost rises by `overheat` for each recorded cast and is kept between 1
 * and 10.
 */
using UnityEngine;

namespace Braveland.Book2 {
  public class SpellMeta : global::SpellMeta {
    public int overheat;
    public int manaCostBonus { get; set; }
    public int timesCasted { get; set; }
    
    public override int GetCost(Spell spell) {
      // For example rage cost 3 + bonus 1 + 2 casts × overheat 2 = 8; a sum of 12 would be capped
      // at 10, and 0 would be raised to 1.
      return Mathf.Max(1, Mathf.Min(10, spell.GetRageCost() + manaCostBonus + timesCasted * overheat));
    }

    public override void Consume(Spell spell) {
      timesCasted += 1;
    }
  }
}
