/*
 * Builds a stackable casted debuff that lowers initiative and damage factor. Each cast adds a
 * cumulative cookie with its own countdown, and the shared effect applies the penalty once for
 * each live cookie.
 */
using UnityEngine;
using RalteNex;
using Braveland.Battle;

public class FearEffect : CreatureStackEffectBuilder {

    public const string Id = "Fear";
    public int initiativeDecrease;
    public float damageDecrease;

    public int turns = 1;

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie() {
        Cookie cookie = new Cookie();
        cookie.indication = CreatureStackEffectIndication.Negative;
        cookie.turnsLeft = turns;
        cookie.builder = this;
        return cookie;
    }

    private class Effect : CreatureStackEffect<FearEffect, Cookie> {
        public Effect(FearEffect builder) : base(builder) {}

        public override string id {
            get { return builder.className.IfWhiteSpace(FearEffect.Id); }
        }

        public override CreatureStackEffectType type {
            get { return CreatureStackEffectType.Casted; }
        }

        public override void Affect(CreatureAttributes attributes) {
            // Runs once per cookie: two casts with initiativeDecrease 3 and damageDecrease 0.1
            // give -6 initiative and -0.2 damage factor.
            for (int i = cookies.Count - 1; i >= 0; i--) {
                attributes.initiative -= builder.initiativeDecrease;
                attributes.damageFactor -= builder.damageDecrease;
            }
        }
    }

    private class Cookie : CumulativeCreatureStackEffectCookie {
        public FearEffect builder;
        public int turnsLeft;

        public override string id {
            get { return builder.className.IfWhiteSpace(FearEffect.Id); }
        }

        public override void OnNewTurn() {
            // Counts down from turns: with turns 1, the first new turn brings it to 0 and the
            // cookie is over; with turns 0, it ends at the first check.
            turnsLeft--;
        }

        public override bool IsOver() {
            return turnsLeft <= 0;
        }
    }
}
