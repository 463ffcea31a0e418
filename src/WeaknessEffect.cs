/*
 * Defines an effect that changes how much damage the stack takes, for a set number of turns. Each
 * cookie counts down from its builder's turns. The effect adds the builder's factor to the
 * incoming damage factor, and it can supply an icon with a localized title and text.
 */
using UnityEngine;
using UVector3 = UnityEngine.Vector3;
using PPTech;

public class WeaknessEffect : CreatureStackEffectBuilder {
	public const string Id = "Weakness";

	public PPSpriteBundle iconBundle;
	[PPSpriteProperty("@iconBundle")]
	public string iconSprite;
	public float iconScale = 0.5f;
	public float factor = 0.1f;
	public int turns = 1;
	
	public override CreatureStackEffectCookie CreateEffectCookie() {
		Cookie cookie = new Cookie();
		cookie.data = this;
		// A factor of zero or below reduces or leaves the damage taken, so it is shown as
		// positive; a factor above zero is shown as negative.
		cookie.indication = factor <= 0.0f ? CreatureStackEffectIndication.Positive : CreatureStackEffectIndication.Negative;
		cookie.turnsLeft = turns;
		return cookie;
	}
	
	public override CreatureStackEffect CreateEffect() {
		return new Effect(this);
	}
	
	public class Effect : CreatureStackEffect<WeaknessEffect, WeaknessEffect.Cookie> {
		public Effect(WeaknessEffect builder)
			: base(builder)
		{}
		
		/// <summary>
		/// Using the class name, with Id as the fallback, keeps builders with different class names
		/// as separate effects.
		/// </summary>
		public override string id { get { return builder.className.IfEmpty(Id); } }
		
		public override CreatureStackEffectType type { get { return CreatureStackEffectType.Casted; } }

		public override bool hasDescription { get { return builder.iconBundle != null && !string.IsNullOrEmpty(builder.iconSprite); } }
		
		public override CreatureStackEffectDescription GetDescription() {
			CreatureStackEffectDescription description = new CreatureStackEffectDescription();
			description.iconBundle = builder.iconBundle;
			description.iconSprite = builder.iconSprite;
			description.iconScale = builder.iconScale;
			description.title = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Title");
			description.text = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Description");
			return description;
		}
		
		public override void Activate() {}
		public override void Deactivate() {}

		public override void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage) {
			// The factor is added once, from the builder, and the result is clamped at zero. For
			// example, 1.0 plus 0.1 gives 1.1, while 1.0 plus -1.5 gives 0.
			damage.damageFactor = Mathf.Max(0.0f, damage.damageFactor + builder.factor);
		}
	}

	public class Cookie : CreatureStackEffectCookie {
		public WeaknessEffect data;
		public int turnsLeft;
		
		public override string id { get { return data.className.IfEmpty(Id); } }
		
		public override void OnNewTurn() {
			// The countdown starts at turns, so turns 1 ends after one new turn.
			--turnsLeft;
		}
		
		public override bool IsOver() {
			return turnsLeft <= 0;
		}
	}
}
