/*
 * Gives a creature a chance to become frightened when a living attacker damages it from one of the
 * tiles yielded by the creature's own tile. A successful fear sets the feature's flag and shows an
 * indicator. At the next creature turn, if that turn is this creature's, it is marked to defend
 * once; the flag is cleared whichever creature moves.
 */
using System;
using UnityEngine;
using LitJson;
using RalteNex;
using Braveland;
using Braveland.Battle;

public class TimidFeature : CreatureFeature {

    public float fearProbability = .5f;
    public FieldTileIndicator fearIndicator;

    private bool _scared;

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    private class Effect : CreatureFeatureEffect<TimidFeature> {
        public Effect(TimidFeature data) : base(data) {}

        public override void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence) {
            if (!source || source.isDead || !target || target.isDead) return;

            bool found = false;
            // Looks for the attacker among the tiles that target.tile enumerates; any other source
            // leaves the creature unaffected.
            foreach (FieldTile tile in target.tile) {
                if (tile.creature == source) {
                    found = true;
                    break;
                }
            }

            if (!found) return;

            // Fear is skipped when the roll reaches fearProbability, so it happens with chance
            // fearProbability. At the default of 0.5 both outcomes are equally likely.
            if (UnityEngine.Random.value >= data.fearProbability) return;
            // Stops here when ActionMeleeFear.ApplyFear reports that fear did not apply, leaving
            // no flag or indicator.
            if (!ActionMeleeFear.ApplyFear(target, source)) return;

            data._scared = true;
            FieldTileIndicator indicator = (FieldTileIndicator)Instantiate(data.fearIndicator);
            // The indicator is placed on the creature's tile at the creature's visual height.
            target.tile.AddIndicator(indicator, target.creature.visualHeight);
        }
    }

    public override void OnNextCreatureTurn(CreatureStack creature) {
        if (_scared && creature == this.creature.stack) {
            creature.scriptData["defendOnce"] = Utilities.DummyValue;
        }
        // Cleared at every next-creature turn, so the defend-once mark is set only if this
        // creature moves next.
        _scared = false;
    }
}
