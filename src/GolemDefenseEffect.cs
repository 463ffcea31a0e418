/*
 * Builds a casted defensive stance whose cookies each scale both defenses by their factor and take
 * away speed, and each cookie's countdown ends it. Adding or removing a cookie marks the target's
 * attributes dirty, so Affect runs again with the new set of cookies.
 */
using UnityEngine;
using RalteNex;
using Braveland.Battle;

public class GolemDefenseEffect : CreatureStackEffectBuilder {
    public const string Id = "GolemDefense";

    public CreatureStackEffectIndication indication;
    public bool activateBeforeTurn = false;

    public float factor = 1.0f;

    public int speedPenalty = 1;

    public int turns = 1;

    public override CreatureStackEffectCookie CreateEffectCookie() {
        Cookie cookie = new Cookie();
        cookie.data = this;
        cookie.turnsLeft = turns;
        cookie.indication = indication;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    public class Effect : CreatureStackEffect<GolemDefenseEffect, Cookie> {
        public Effect(GolemDefenseEffect builder) : base(builder) {
            // Copied from the builder when the effect is constructed, so later changes to the
            // builder's field do not reach an existing effect.
            this.activateBeforeTurn = builder.activateBeforeTurn;
        }

        public override string id {
            get { return builder.className.IfEmpty(GolemDefenseEffect.Id); }
        }

        public override CreatureStackEffectType type {
            get { return CreatureStackEffectType.Casted; }
        }

        /// <summary>
        /// Activation and deactivation do nothing here; the cookie's add and remove hooks trigger
        /// the refresh instead.
        /// </summary>
        public override void Activate() {}
        public override void Deactivate() {}

        public override void Affect(CreatureAttributes attributes) {
            float factor = 1f;
            int speedPenalty = 0;
            // Factors multiply and penalties add: two cookies with factor 0.5 and penalty 1 give
            // 0.25 and 2, so defense 10 becomes floor(2.5) = 2.
            foreach (Cookie cookie in cookies) {
                factor *= cookie.data.factor;
                speedPenalty += cookie.data.speedPenalty;
            }
            attributes.magicalDefense = Mathf.FloorToInt(attributes.magicalDefense * factor);
            attributes.physicalDefense = Mathf.FloorToInt(attributes.physicalDefense * factor);
            // Speed of 1 or lower is left as is; otherwise the result never drops below 1, so
            // speed 3 with penalty 4 becomes 1.
            if (attributes.speed > 1) {
                attributes.speed = Mathf.Max(1, attributes.speed - speedPenalty);
            }
        }
    }

    public class Cookie : CreatureStackEffectCookie {
        public GolemDefenseEffect data;
        public int turnsLeft = 0;

        public override string id {
            get { return data.className.IfEmpty(GolemDefenseEffect.Id); }
        }

        public override void OnAdded() {
            effect.target.SetAttributesDirty();
        }

        public override void OnRemoved() {
            effect.target.SetAttributesDirty();
        }

        public override void OnNewTurn() {
            turnsLeft--;
        }

        public override bool IsOver() {
            return turnsLeft <= 0;
        }
    }
}
