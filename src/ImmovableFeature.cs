/*
 * Permanent trait that adds one to the "cantMove" custom counter each time attributes are
 * computed; freeze raises the same counter, so both add to one count.
 */
using Braveland.Battle;
using Braveland;
using UnityEngine;
using LitJson;
using RalteNex;

public class ImmovableFeature : CreatureFeature {
    public override CreatureStackEffect CreateEffect() {
        return new Effect();
    }

    private class Effect : CreatureFeatureEffect {
        public override void Affect(CreatureAttributes attributes) {
            attributes.custom["cantMove"] = attributes.custom.Int("cantMove") + 1;
        }
    }
}
