/*
 * Defines a stun that makes the stack skip turns for a set number of turns. Each cookie points
 * back to its builder and counts the turns that have passed. The effect adds to the skipTurn
 * counter and can supply an icon with a localized title and text.
 */
using UnityEngine;
using UVector3 = UnityEngine.Vector3;
using LitJson;
using PPTech;

public class StunEffect : CreatureStackEffectBuilder {
	public const string Id = "Stun";

	public PPSpriteBundle iconBundle;
	[PPSpriteProperty("@iconBundle")]
	public string iconSprite;
	public float iconScale = 0.5f;
	public int turns = 1;
	
	public override CreatureStackEffect CreateEffect() {
		return new Effect(this);
	}

	public override CreatureStackEffectCookie CreateEffectCookie() {
		Cookie cookie = new Cookie();
		cookie.data = this;
		// A stun is always shown as negative, whatever its settings.
		cookie.indication = CreatureStackEffectIndication.Negative;
		return cookie;
	}

	private class Effect : CreatureStackEffect<StunEffect, StunEffect.Cookie> {
		public Effect(StunEffect builder)
			: base(builder)
		{
			activateBeforeTurn = true;
		}

		public override string id { get { return Id; } }

		public override CreatureStackEffectType type { get { return CreatureStackEffectType.Casted; } }

		/// <summary>
		/// A description exists only when both the icon bundle and the sprite name are set.
		/// </summary>
		public override bool hasDescription { get { return builder.iconBundle != null && !string.IsNullOrEmpty(builder.iconSprite); } }

		public override CreatureStackEffectDescription GetDescription() {
			CreatureStackEffectDescription description = new CreatureStackEffectDescription();
			description.iconBundle = builder.iconBundle;
			description.iconSprite = builder.iconSprite;
			description.iconScale = builder.iconScale;
			// The localization keys use the builder's class name, with Id as the fallback through
			// IfEmpty. With no class name, the keys are Effects.Stun.Title and
			// Effects.Stun.Description.
			description.title = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Title");
			description.text = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Description");
			return description;
		}

		public override void Affect(CreatureAttributes attributes) {
			// Uses the same skipTurn counter as SkipTurnEffect, so stuns and other skips add
			// together.
			attributes.custom["skipTurn"] = ((JValue) attributes.custom).Int("skipTurn") + 1;
		}
	}
	
	private class Cookie : CreatureStackEffectCookie {
		public StunEffect data;
		public int turns;

		public override string id { get { return Id; } }

		public override void OnNewTurn() {
			++turns;
		}

		public override bool IsOver() {
			// The cookie ends once the count of new turns reaches the builder's turns. With 0
			// turns it is over immediately.
			return turns >= data.turns;
		}
	}
}
