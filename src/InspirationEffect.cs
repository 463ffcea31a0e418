/*
 * Builds a stackable casted buff that raises initiative by initiativeIncrease once per live
 * cookie, and each cookie counts down from turns. The effect and the cookie both use the fixed
 * Inspiration id, so the cookie keeps no link back to the builder.
 */
using UnityEngine;
using RalteNex;
using Braveland.Battle;

public class InspirationEffect : CreatureStackEffectBuilder {
    public const string Id = "Inspiration";

    public int initiativeIncrease;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie() {
        Cookie cookie = new Cookie();
        cookie.indication = CreatureStackEffectIndication.Positive;
        cookie.turnsLeft = turns;
        return cookie;
    }

    private class Effect : CreatureStackEffect<InspirationEffect, Cookie> {
        public Effect(InspirationEffect builder) : base(builder) {}

        public override string id {
            get { return Id; }
        }

        public override CreatureStackEffectType type {
            get { return CreatureStackEffectType.Casted; }
        }

        public override void Affect(CreatureAttributes attributes) {
            // Three cookies with initiativeIncrease 2 add 6 initiative.
            for (int i = cookies.Count - 1; i >= 0; i--) {
                attributes.initiative += builder.initiativeIncrease;
            }
        }
    }

    private class Cookie : CumulativeCreatureStackEffectCookie {
        public int turnsLeft;

        public override string id {
            get { return Id; }
        }

        public override void OnNewTurn() {
            // With turns 2, the cookie lasts through one new turn and ends on the second; with
            // turns 0, it is over at the first check.
            turnsLeft--;
        }

        public override bool IsOver() {
            return turnsLeft <= 0;
        }
    }
}
