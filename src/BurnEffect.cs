/*
 * Deals damage to a creature stack at the start of its turns while the effect holds cookies. The
 * Effect sets activateBeforeTurn and does its work in OnBeforeNewTurn: it sums the count of every
 * cookie, plays the builder's damage animation if one resolves, and applies that sum as action
 * damage to the target. Each Cookie counts elapsed turns up from zero and is over once that count
 * reaches the builder's turns. Description and id keys use className directly, with no fallback.
 */
using System.Collections;
using RalteNex;
using UnityEngine;

public class BurnEffect : CreatureStackEffectBuilder
{
    public PPSpriteBundle iconBundle;

    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;

    public ActionDamage damage;

    public AnimationBase damageAnimation;

    public float iconScale = 0.5f;

    public int turns = 1;

    class Effect : CreatureStackEffect<BurnEffect, Cookie>
    {
        public Effect(BurnEffect builder)
            : base(builder)
        {
            // Sets the base-class activateBeforeTurn flag for this effect.
            activateBeforeTurn = true;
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
                title = Localization.GetMessage("Effects." + builder.className + ".Title"),
                text = Localization.GetMessage("Effects." + builder.className + ".Description")
            };
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override IEnumerator OnBeforeNewTurn(AnimationSequence animationSequence)
        {
            // The damage value is the total count of all cookies: cookies with counts 1 and 3 pass
            // 4 to TakeActionDamage. With a total of zero, neither the animation nor the damage
            // happens.
            int count = 0;
            for (int i = 0; i < cookies.Count; i++)
            {
                count += cookies[i].count;
            }
            if (count > 0)
            {
                var animation = AnimationBase.GetAnimation(builder.damageAnimation);
                // A missing animation only skips the visual; the damage is still applied.
                if (animation != null)
                {
                    animationSequence.Play(animation, target, target.tile);
                }
                target.TakeActionDamage(null, count, null, builder.damage, 1f, animationSequence);
            }
            // Returns no iterator; all the work is done before returning and is queued on
            // animationSequence.
            return null;
        }
    }

    class Cookie : CreatureStackEffectCookie
    {
        public BurnEffect data;
        /// <summary>
        /// Counts upward from its default of zero. With the builder's default of 1, one OnNewTurn
        /// makes IsOver true; a builder turns value of 0 makes it over at once.
        /// </summary>
        public int turns;

        public override string id
        {
            get { return data.className; }
        }

        public override void OnNewTurn()
        {
            ++turns;
        }

        public override bool IsOver()
        {
            return turns >= data.turns;
        }
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.data = this;
        // Burn cookies are always shown as negative.
        cookie.indication = CreatureStackEffectIndication.Negative;
        return cookie;
    }
}
