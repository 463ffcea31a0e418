/*
 * Gives a creature a permanent mechanic effect that adds one to the "alwaysRetaliate" custom
 * attribute counter each time attributes are computed, so several sources add up.
 */
using Braveland.Battle;
using Braveland;
using UnityEngine;
using LitJson;
using RalteNex;

public class AlwaysRetaliateFeature : CreatureFeature {

    public override CreatureStackEffect CreateEffect() {
        return new Effect();
    }

    private class Effect : CreatureFeatureEffect {
        public override void Affect(CreatureAttributes attributes) {
            attributes.custom["alwaysRetaliate"] = attributes.custom.Int("alwaysRetaliate") + 1;
        }
    }
}
