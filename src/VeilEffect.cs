/*
 * Defines a veil that can make actions sent by the stack miss, for a set number of turns. Each
 * cookie carries its builder's miss chance and counts the turns that have passed. Before an action
 * is sent, the effect rolls against the highest chance among all active cookies.
 */
using UnityEngine;
using UVector3 = UnityEngine.Vector3;
using PPTech;

public class VeilEffect : CreatureStackEffectBuilder {
	public const string Id = "Veil";
	
	public PPSpriteBundle iconBundle;
	[PPSpriteProperty("@iconBundle")]
	public string iconSprite;
	public float iconScale = 0.5f;
	public int turns = 1;
	[Range(0.0f, 1.0f)] public float missChance = 1.0f;
	
	public override CreatureStackEffect CreateEffect() {
		return new Effect(this);
	}
	
	public override CreatureStackEffectCookie CreateEffectCookie() {
		Cookie cookie = new Cookie();
		cookie.data = this;
		cookie.indication = CreatureStackEffectIndication.Negative;
		return cookie;
	}

	private class Effect : CreatureStackEffect<VeilEffect, VeilEffect.Cookie> {
		public Effect(VeilEffect builder)
			: base(builder)
		{}
		
		/// <summary>
		/// The id falls back to Id when the class name is blank, so builders with different class
		/// names give separate effects.
		/// </summary>
		public override string id { get { return builder.className.IfWhiteSpace(Id); } }
		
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

		public override void BeforeSendAction(ActionBase action, CreatureStack target, ref ActionState state) {
			// A result that is already a miss is left as it is, and no roll is made.
			if (state.result == ActionResult.Miss) {
				return;
			}

			float chance = 0.0f;

			// Chances are not summed: the highest one wins. For example, cookies with 0.3 and 0.6
			// give a 0.6 chance.
			for (int i = 0; i < cookies.Count; ++i) {
				chance = Mathf.Max(chance, cookies[i].data.missChance);
			}

			if (chance <= 0.0f) {
				return;
			}

			// A chance of 1 or more misses without a roll. Otherwise Random.value, which lies
			// between 0 and 1, decides.
			if (chance >= 1.0f || Random.value < chance) {
				state.result = ActionResult.Miss;
			}
		}
	}
	
	private class Cookie : CreatureStackEffectCookie {
		public VeilEffect data;
		public int turns;
		
		public override string id { get { return data.className.IfWhiteSpace(Id); } }
		
		public override void OnNewTurn() {
			++turns;
		}
		
		public override bool IsOver() {
			return turns >= data.turns;
		}
	}
}
