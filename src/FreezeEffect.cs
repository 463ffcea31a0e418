/*
 * Builds a casted debuff that roots a creature. The effect carries the CantMove flag and also
 * raises the "cantMove" custom counter. A per-cast cookie counts elapsed turns against the
 * builder's turns setting. When an icon is configured, the effect offers a localized title and
 * text for display.
 */
using UnityEngine;
using RalteNex;
using Braveland.Battle;

public class FreezeEffect : CreatureStackEffectBuilder {

    public const string Id = "Freeze";

    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public float iconScale = .5f;

    public int turns = 1;

    public override CreatureStackEffect CreateEffect() {
        Effect effect = new Effect(this);
        // The flag is set here on every effect this builder creates, so movement is blocked from
        // the moment the effect exists.
        effect.flags = CreatureStackEffectFlags.CantMove;
        return effect;
    }

    public override CreatureStackEffectCookie CreateEffectCookie() {
        Cookie cookie = new Cookie();
        cookie.data = this;
        cookie.indication = CreatureStackEffectIndication.Negative;
        return cookie;
    }

    private class Effect : CreatureStackEffect<FreezeEffect, Cookie> {
        public Effect(FreezeEffect builder) : base(builder) {}

        public override string id {
            get { return FreezeEffect.Id; }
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
            // Keys take the form Effects.<className>.Title and .Description, with Freeze used when
            // className is empty, while the id stays the fixed Freeze.
            description.title = Localization.GetMessage("Effects." + builder.className.IfEmpty(FreezeEffect.Id) + ".Title");
            description.text = Localization.GetMessage("Effects." + builder.className.IfEmpty(FreezeEffect.Id) + ".Description");
            return description;
        }

        public override void Affect(CreatureAttributes attributes) {
            // A counter rather than a flag, so a freeze and an immovable trait together give 2.
            attributes.custom["cantMove"] = attributes.custom.Int("cantMove") + 1;
        }
    }

    private class Cookie : CreatureStackEffectCookie {
        public FreezeEffect data;
        public int turns = 0;

        public override string id {
            get { return FreezeEffect.Id; }
        }

        public override void OnNewTurn() {
            // Counts up from 0: with data.turns 2 the cookie ends after the second new turn, and
            // with 0 it is over at the first check.
            turns++;
        }

        public override bool IsOver() {
            return turns >= data.turns;
        }
    }
}
