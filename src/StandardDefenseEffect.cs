/*
 * Defines a defense buff that raises physical and magical defense for a fixed number of turns.
 * Each cookie counts down from the builder's turns. The effect adds the buffs of the builder it
 * was created from.
 */
using UnityEngine;
using UVector3 = UnityEngine.Vector3;

public class StandardDefenseEffect : CreatureStackEffectBuilder {
	public const string Id = "StandardDefense";

	public float physicalDefenseBuff = 20.0f;
	public float magicalDefenseBuff = 20.0f;
	public int turns = 1;
	
	public override CreatureStackEffectCookie CreateEffectCookie() {
		Cookie cookie = new Cookie();
		// The countdown starts at turns, so turns 1 ends after a single new turn, and 0 or less is
		// over at once.
		cookie.turnsLeft = turns;
		return cookie;
	}
	
	public override CreatureStackEffect CreateEffect() {
		return new Effect(this);
	}
	
	public class Effect : CreatureStackEffect<StandardDefenseEffect, StandardDefenseEffect.Cookie> {
		public Effect(StandardDefenseEffect builder)
			: base(builder)
		{
			activateBeforeTurn = true;
		}
		
		public override string id { get { return Id; } }
		
		public override CreatureStackEffectType type { get { return CreatureStackEffectType.NotCasted; } }
		
		public override void Affect(CreatureAttributes attributes) {
			// Adds the builder's buff once, whatever the number of cookies, and floors the sum.
			// For example, a defense of 10 plus 20.5 gives 30.
			attributes.physicalDefense = Mathf.FloorToInt(attributes.physicalDefense + builder.physicalDefenseBuff);
			attributes.magicalDefense = Mathf.FloorToInt(attributes.magicalDefense + builder.magicalDefenseBuff);
		}
	}
	
	public class Cookie : CreatureStackEffectCookie {
		public int turnsLeft;

		public override string id { get { return Id; } }
		
		public override void OnNewTurn() {
			--turnsLeft;
		}
		
		public override bool IsOver() {
			return turnsLeft <= 0;
		}
	}
}
