/*
 * Hands a creature stack to another player while a control cookie carrying that player is
 * attached. Affect walks the cookies newest first and sets the stack's effective player from the
 * first cookie that has a player. Deactivate, which runs when the last cookie goes, clears the
 * override. Each Cookie is cumulative, so adding or removing one marks the target's attributes
 * dirty; each one reports itself over at every check. Both the effect id and the cookie id are
 * null when className is empty.
 */
using UnityEngine;
using RalteNex;

public class ControlEffect : CreatureStackEffectBuilder
{
    public PPSpriteBundle iconBundle;

    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;

    public float iconScale = 0.5f;

    public class Effect : CreatureStackEffect<ControlEffect, Cookie>
    {
        public Effect(ControlEffect builder) : base(builder)
        {
        }

        public override string id
        {
            // IfEmpty(null) gives a null id rather than a fallback name when className is empty.
            get { return builder.className.IfEmpty(null); }
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override bool hasDescription
        {
            // Unlike the other effects, a description also requires a className that is not blank,
            // since className forms the localization keys.
            get { return !PPText.IsNullOrWhiteSpace(builder.className) && builder.iconBundle != null && !string.IsNullOrEmpty(builder.iconSprite); }
        }

        public override CreatureStackEffectDescription GetDescription()
        {
            return new CreatureStackEffectDescription
            {
                iconBundle = builder.iconBundle,
                iconSprite = builder.iconSprite,
                iconScale = builder.iconScale,
                title = Localization.GetMessage("Effects." + builder.className + ".Title"),
                text = Localization.GetMessage("Effects." + builder.className + ".Description"),
            };
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // The base call marks attributes dirty first; clearing the player then lets the stack
            // return to its own player.
            target.SetEffectivePlayer(null);
        }

        public override void Affect(CreatureAttributes attributes)
        {
            // The most recently added cookie with a player wins: cookies from player A and then
            // player B give B. Cookies without a player are skipped.
            for (int i = cookies.Count - 1; i >= 0; i--)
            {
                if (cookies[i].player)
                {
                    target.SetEffectivePlayer(cookies[i].player);
                    break;
                }
            }
        }
    }

    public class Cookie : CumulativeCreatureStackEffectCookie
    {
        public ControlEffect builder;

        public override string id
        {
            get { return builder.className.IfEmpty(null); }
        }

        public override bool IsOver()
        {
            return true;
        }
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.builder = this;
        // Being controlled is always shown as negative.
        cookie.indication = CreatureStackEffectIndication.Negative;
        return cookie;
    }
}
