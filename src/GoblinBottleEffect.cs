/*
 * Builds a stackable buff that raises speed by one per cookie. For the creature's default action,
 * or any melee or ranged action, it doubles the damage dealt and plays the configured attack
 * animation on the creature when the action's animation starts.
 */
using UnityEngine;
using RalteNex;
using Braveland.Battle;

public class GoblinBottleEffect : CreatureStackEffectBuilder {
    public const string Id = "GoblinBottle";

    public AnimationBase attackAnimation;

    public override CreatureStackEffectCookie CreateEffectCookie() {
        Cookie cookie = new Cookie();
        cookie.data = this;
        cookie.indication = CreatureStackEffectIndication.Positive;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    public class Effect : CreatureStackEffect<GoblinBottleEffect, Cookie> {
        public Effect(GoblinBottleEffect builder) : base(builder) {}

        public override string id {
            // The effect id and the cookie id both fall back to "GoblinBottle", so they match when
            // className is empty.
            get { return builder.className.IfEmpty(GoblinBottleEffect.Id); }
        }

        public override CreatureStackEffectType type {
            get { return CreatureStackEffectType.Casted; }
        }

        public override CreatureStackEffectIndication GetIndication() {
            return CreatureStackEffectIndication.Positive;
        }

        public override void Affect(CreatureAttributes attributes) {
            // Two cookies give +2 speed.
            attributes.speed += 1 * cookies.Count;
        }

        public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ref int value) {
            // this.target is the creature holding the bottle, unlike the target parameter, which
            // is the creature being hit. Doubling happens once whatever the cookie count: 13
            // becomes 26.
            if (this.target.creature.defaultAction != action && !(action is ActionMelee) && !(action is ActionRanged)) return;
            value *= 2;
        }

        public override void OnActionAnimationStart(ActionBase action, AnimationSequence animationSequence) {
            if (target.creature.defaultAction != action && !(action is ActionMelee) && !(action is ActionRanged)) return;

            // Fetched through AnimationBase.GetAnimation on each qualifying action and played at
            // the holder's own tile.
            AnimationBase animation = AnimationBase.GetAnimation(builder.attackAnimation);
            animationSequence.Play(animation, target, target.tile);
        }
    }

    public class Cookie : CumulativeCreatureStackEffectCookie {
        public GoblinBottleEffect data;

        public override string id {
            get { return data.className.IfEmpty(GoblinBottleEffect.Id); }
        }
    }
}
