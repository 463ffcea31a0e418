/*
 * Builds a casted debuff that raises the "silence" custom counter while active, with a per-cast
 * cookie counting elapsed turns against the builder's turns setting. Its id is always the fixed
 * Silence, while the localized description keys use className when it is set. A description is
 * offered only when both an icon bundle and a sprite are set.
 */
using UnityEngine;
using LitJson;
using RalteNex;
using Braveland.Battle;

public class SilenceEffect : CreatureStackEffectBuilder {

    public const string Id = "Silence";

    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public float iconScale = .5f;

    public int turns = 1;

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie() {
        Cookie cookie = new Cookie();
        cookie.data = this;
        cookie.indication = CreatureStackEffectIndication.Negative;
        return cookie;
    }

    private class Effect : CreatureStackEffect<SilenceEffect, Cookie> {
        public Effect(SilenceEffect builder) : base(builder) {}

        public override string id {
            get { return SilenceEffect.Id; }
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
            // Keys read Effects.<className>.Title and .Description, with Silence used when
            // className is empty.
            description.title = Localization.GetMessage("Effects." + builder.className.IfEmpty(SilenceEffect.Id) + ".Title");
            description.text = Localization.GetMessage("Effects." + builder.className.IfEmpty(SilenceEffect.Id) + ".Description");
            return description;
        }

        public override void Affect(CreatureAttributes attributes) {
            // A counter rather than a flag, so two silence sources give 2.
            attributes.custom["silence"] = attributes.custom.Int("silence") + 1;
        }
    }

    private class Cookie : CreatureStackEffectCookie {
        public SilenceEffect data;
        public int turns = 0;

        public override string id {
            get { return SilenceEffect.Id; }
        }

        public override void OnNewTurn() {
            // Counts up from 0: turns 3 ends the cookie after the third new turn, and 0 ends it at
            // the first check.
            turns++;
        }

        public override bool IsOver() {
            return turns >= data.turns;
        }
    }
}
