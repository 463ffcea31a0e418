/*
 * Scales a creature stack's defenseFactor for a set number of turns. Each application adds a
 * cumulative Cookie with a countdown, which marks attributes dirty when added or removed. The
 * Effect multiplies the factor by every cookie's factor in Affect, so stacked applications
 * compound.
 */
using RalteNex;
using UnityEngine;

public class DefenseFactorEffect : CreatureStackEffectBuilder
{
    public const string Id = "DefenseFactor";

    public float factor = 1f;

    public int turns = 2;

    public class Effect : CreatureStackEffect<DefenseFactorEffect, Cookie>
    {
        public Effect(DefenseFactorEffect builder)
            : base(builder)
        {
        }

        public override string id
        {
            get { return builder.className.IfEmpty(Id); }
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

        public override void Affect(CreatureAttributes attributes)
        {
            foreach (var cookie in cookies)
            {
                // Compounds the factors: two cookies of 0.5 take a factor of 1 to 0.25, and a
                // cookie factor of 0 zeroes it.
                attributes.defenseFactor *= cookie.data.factor;
            }
        }
    }

    public class Cookie : CumulativeCreatureStackEffectCookie
    {
        public DefenseFactorEffect data;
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
        // A factor of exactly 1 is marked Negative; only factors above 1 count as Positive.
        cookie.indication = factor > 1f ? CreatureStackEffectIndication.Positive : CreatureStackEffectIndication.Negative;
        cookie.turnsLeft = turns;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }
}
