/*
 * Lets a creature dodge at most one hostile action per turn. Before an action lands, the effect
 * rolls against evasionProbability and turns a normal result into an evasion. It records the dodge
 * in the feature's flag, which both share, and OnNewTurn clears that flag.
 */
using System;
using UnityEngine;
using LitJson;
using RalteNex;
using Braveland;
using Braveland.Battle;

public class EvasionFeature : CreatureFeature {

    public float evasionProbability = .5f;

    private bool _evaded;

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    private class Effect : CreatureFeatureEffect<EvasionFeature> {
        public Effect(EvasionFeature data) : base(data) {}

        public override void BeforeReceiveAction(CreatureStack source, ActionBase action, ref ActionState state) {
            // Skips when this turn's dodge is already used, the result was already changed, there
            // is no source, the source is on the same side, or the chance is zero or below.
            if (data._evaded || state.result != ActionResult.Normal || !source || source.player == target.player || data.evasionProbability <= 0f) return;

            // A chance of 1 or more evades without a roll.
            if (data.evasionProbability >= 1f || UnityEngine.Random.value < data.evasionProbability) {
                data._evaded = true;
                state.result = ActionResult.Evasion;
            }
        }
    }

    public override void OnNewTurn() {
        _evaded = false;
    }
}
