/*
 * Permanent trait that adds one to the "noEnemyRetaliation" custom counter each time attributes
 * are computed, so several sources add up.
 */
using Braveland.Battle;
using Braveland;
using UnityEngine;
using LitJson;
using RalteNex;

public class NoEnemyRetaliationFeature : CreatureFeature {

    public override CreatureStackEffect CreateEffect() {
        return new Effect();
    }

    private class Effect : CreatureFeatureEffect {
        public override void Affect(CreatureAttributes attributes) {
            attributes.custom["noEnemyRetaliation"] = attributes.custom.Int("noEnemyRetaliation") + 1;
        }
    }
}
