/*
 * Permanent trait that cuts physical damage taken from ranged actions by damageFactor, keeping any
 * nonzero result at 1 or more.
 */
using UnityEngine;
using LitJson;
using RalteNex;
using Braveland;
using Braveland.Battle;

public class SkeletonResistanceFeature : CreatureFeature {

    public float damageFactor = .67f;

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    private class Effect : CreatureFeatureEffect {
        private SkeletonResistanceFeature _feature;

        public Effect(SkeletonResistanceFeature feature) {
            _feature = feature;
        }

        public override void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ref int value) {
            if (value == 0) return;
            ActionRanged actionRanged = action as ActionRanged;
            if (actionRanged && actionRanged.damage.type == ActionDamageType.Physical) {
                // Floors, then clamps: factor 0.67 turns 10 into 6, and turns 1 into 0, which is
                // raised to 1; zero damage returns early and stays 0.
                value = Mathf.Max(1, Mathf.FloorToInt(_feature.damageFactor * value));
            }
        }
    }
}
