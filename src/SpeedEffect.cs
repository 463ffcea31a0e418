/*
 * Defines a cumulative speed modifier. Each cookie carries the bonus of the builder that created
 * it, and the single effect sums the bonuses of all active cookies into the stack's speed. The
 * indication shown comes from the sign of the bonus.
 */
using UnityEngine;
using UVector3 = UnityEngine.Vector3;

public class SpeedEffect : CreatureStackEffectBuilder {
	public const string Id = "SpeedBonus";

	public int bonus = 0;
	
	public override CreatureStackEffect CreateEffect() {
		return new Effect(this);
	}

	public override CreatureStackEffectCookie CreateEffectCookie() {
		Cookie cookie = new Cookie();
		cookie.data = this;
		cookie.indication = bonus.Sign(
			CreatureStackEffectIndication.Negative,
			CreatureStackEffectIndication.None,
			CreatureStackEffectIndication.Positive
		);
		return cookie;
	}

	public class Effect : CreatureStackEffect<SpeedEffect, SpeedEffect.Cookie> {
		public Effect(SpeedEffect builder)
			: base(builder)
		{}

		public override string id { get { return Id; } }

		public override CreatureStackEffectType type { get { return CreatureStackEffectType.Casted; } }

		public override void Activate() {}
		public override void Deactivate() {}

		public override void Affect(CreatureAttributes attributes) {
			// A speed of 0 is left alone, so a stack that cannot move stays that way.
			if (attributes.speed == 0) {
				return;
			}

			int bonus = 0;

			for (int i = 0; i < cookies.Count; ++i) {
				bonus += cookies[i].data.bonus;
			}

			// The result never drops below 1. For example, speed 4 with bonuses of -2 and -3 gives
			// -1, which becomes 1.
			attributes.speed = Mathf.Max(1, attributes.speed + bonus);
		}
	}

	public class Cookie : CumulativeCreatureStackEffectCookie {
		public SpeedEffect data;

		public override string id { get { return Id; } }

		/// <summary>
		/// Always reports the cookie as over whenever it is checked.
		/// </summary>
		public override bool IsOver() {
			return true;
		}
	}
}
