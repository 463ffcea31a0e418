/*
 * Builds a casted debuff that can make a veiled creature's ranged shots miss. Before a ranged
 * action is sent, the effect takes the highest missChance among its cookies and rolls once. Each
 * cast's cookie counts elapsed turns, and a localized description is offered when icon data is
 * set.
 */
using System;
using UnityEngine;
using LitJson;
using RalteNex;
using Braveland.Battle;

public class RangedVeilEffect : CreatureStackEffectBuilder {

    public const string Id = "RangedVeil";

    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public float iconScale = .5f;

    public int turns = 1;

    [Range(0, 1)]
    public float missChance = 1.0f;

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie() {
        Cookie cookie = new Cookie();
        cookie.data = this;
        cookie.indication = CreatureStackEffectIndication.Negative;
        return cookie;
    }

    private class Effect : CreatureStackEffect<RangedVeilEffect, Cookie> {
        public Effect(RangedVeilEffect builder) : base(builder) {}

        public override string id {
            get { return builder.className.IfWhiteSpace(RangedVeilEffect.Id); }
        }

        public override CreatureStackEffectType type {
            get { return CreatureStackEffectType.Casted; }
        }

        public override bool hasDescription {
            get { return builder.iconBundle != null && !string.IsNullOrEmpty(builder.iconSprite); }
        }

        public override CreatureStackEffectDescription GetDescription() {
            CreatureStackEffectDescription description = new CreatureStackEffectDescription();
            description.iconBundle = builder.iconBundle;
            description.iconSprite = builder.iconSprite;
            description.iconScale = builder.iconScale;
            description.title = Localization.GetMessage("Effects." + builder.className.IfEmpty(RangedVeilEffect.Id) + ".Title");
            description.text = Localization.GetMessage("Effects." + builder.className.IfEmpty(RangedVeilEffect.Id) + ".Description");
            return description;
        }

        public override void BeforeSendAction(ActionBase action, CreatureStack target, ref ActionState state) {
            ActionRanged rangedAction = action as ActionRanged;
            // A ranged action is treated as melee, and skipped, only when it is in proximity and
            // its proximity mode is Melee.
            if (!rangedAction || (rangedAction.inProximity && rangedAction.proximity == ActionRangedProximity.Melee)) return;
            // A shot that has already missed needs no roll.
            if (state.result == ActionResult.Miss) return;

            float missChance = 0;
            // Takes the maximum, not a sum: cookies at 0.3 and 0.6 give 0.6.
            for (int i = 0; i < cookies.Count; i++) {
                missChance = Mathf.Max(missChance, cookies[i].data.missChance);
            }

            if (missChance <= 0) return;

            // At 1 or more the shot misses without a roll; below that, a roll under the chance
            // misses, so 0.6 misses about six times in ten.
            if (missChance >= 1.0f || UnityEngine.Random.value < missChance) {
                state.result = ActionResult.Miss;
            }
        }
    }

    private class Cookie : CreatureStackEffectCookie {
        public RangedVeilEffect data;
        public int turns = 0;

        public override string id {
            get { return data.className.IfWhiteSpace(RangedVeilEffect.Id); }
        }

        public override void OnNewTurn() {
            // Counts up from 0; with turns 1, the veil ends after the first new turn.
            turns++;
        }

        public override bool IsOver() {
            return turns >= data.turns;
        }
    }
}
