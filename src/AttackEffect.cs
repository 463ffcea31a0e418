/*
 * Gives a creature stack a damage-factor bonus that lasts a set number of turns.
 * CreateEffectCookie makes one Cookie per application, holding this builder, a turn countdown and
 * a positive or negative indication. CreateEffect makes the Effect that collects those cookies and
 * applies them in Affect. Each cookie counts down on OnNewTurn and reports itself over once the
 * countdown reaches zero.
 */
using UnityEngine;
using RalteNex;

public class AttackEffect : CreatureStackEffectBuilder
{
    public const string Id = "AttackBonus";

    public PPSpriteBundle iconBundle;

    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;

    public float iconScale = 0.5f;

    public float bonus = +0.1f;

    public int turns = 2;

    public class Effect : CreatureStackEffect<AttackEffect, Cookie>
    {
        public Effect(AttackEffect builder) : base(builder)
        {
        }

        public override string id
        {
            // An empty className falls back to "AttackBonus", the same key the description uses
            // for its localization lookups.
            get { return builder.className.IfEmpty(Id); }
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override bool hasDescription
        {
            get { return builder.iconBundle != null && !string.IsNullOrEmpty(builder.iconSprite); }
        }

        public override CreatureStackEffectDescription GetDescription()
        {
            return new CreatureStackEffectDescription
            {
                iconBundle = builder.iconBundle,
                iconSprite = builder.iconSprite,
                iconScale = builder.iconScale,
                title = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Title"),
                text = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Description")
            };
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        /// <summary>
        /// With a className set, the builder's bonus is added once however many cookies are
        /// stacked: three applications of 0.1 give +0.1. Without one, every cookie adds its own
        /// bonus: three cookies of 0.1 give +0.3.
        /// </summary>
        public override void Affect(CreatureAttributes attributes)
        {
            if (!string.IsNullOrEmpty(builder.className))
            {
                attributes.damageFactor += builder.bonus;
            }
            else
            {
                foreach (var cookie in cookies)
                {
                    attributes.damageFactor += cookie.data.bonus;
                }
            }
            // Keeps the factor from going negative: a factor of 0.2 with a bonus of -0.5 gives
            // -0.3, which becomes 0.
            attributes.damageFactor = Mathf.Max(attributes.damageFactor, 0f);
        }
    }

    public class Cookie : CumulativeCreatureStackEffectCookie
    {
        public AttackEffect data;
        public int turnsLeft;

        public override string id
        {
            get { return data.className.IfEmpty(Id); }
        }

        public override void OnNewTurn()
        {
            --turnsLeft;
        }

        public override bool IsOver()
        {
            return turnsLeft <= 0;
        }
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.data = this;
        // A bonus of exactly zero is marked Negative.
        cookie.indication = bonus > 0f ? CreatureStackEffectIndication.Positive : CreatureStackEffectIndication.Negative;
        // With the default of 2, IsOver becomes true after the second OnNewTurn.
        cookie.turnsLeft = turns;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }
}
