/*
 * Defines an effect that makes a stack skip turns for a set number of turns. Each cookie keeps a
 * reference to this builder and counts the turns that have passed. The effect adds to the shared
 * skipTurn counter.
 */
using UnityEngine;
using UVector3 = UnityEngine.Vector3;
using LitJson;

public class SkipTurnEffect : CreatureStackEffectBuilder {
	// Skip your turn for N turns
	public int turns = 1;

	public override CreatureStackEffect CreateEffect() {
		return new Effect(this);
	}
	
	public override CreatureStackEffectCookie CreateEffectCookie() {
		Cookie cookie = new Cookie();
		cookie.data = this;
		return cookie;
	}
	
	private class Effect : CreatureStackEffect<SkipTurnEffect, SkipTurnEffect.Cookie> {
		public Effect(SkipTurnEffect builder)
			: base(builder)
		{}
		
		public override string id { get { return null; } }
		
		public override CreatureStackEffectType type { get { return CreatureStackEffectType.NotCasted; } }

		public override void Affect(CreatureAttributes attributes) {
			// Adds one to the counter, so several skip sources stacked on the stack are all
			// counted.
			attributes.custom["skipTurn"] = ((JValue) attributes.custom).Int("skipTurn") + 1;
		}
	}
	
	private class Cookie : CreatureStackEffectCookie {
		public SkipTurnEffect data;
		/// <summary>
		/// Starts at 0 and rises by one on each new turn. With turns set to 1, the cookie is over
		/// after the first new turn; with 0, it is over at once.
		/// </summary>
		public int turns;

		public override string id { get { return null; } }

		public override void OnNewTurn() {
			++turns;
		}

		public override bool IsOver() {
			return turns >= data.turns;
		}
	}
}
