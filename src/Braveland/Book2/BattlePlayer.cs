/*
 * Book 2 battle side whose special button opens a mana-based spell menu. Initialize links each
 * non-null entry of availableSpells to this player. StartNewTurn resets the per-turn cast
 * allowance and regenerates mana, animating the gain on the button for a human side.
 * ProcessSpecialButton opens the spell popup and forwards the choice to the waiting state, while
 * CheckSpellAvailable and ConsumeSpell gate and charge each cast against both mana and that
 * allowance. AddCreatureEffects turns the current Book 2 player's learned skills into stack
 * effects or attribute changes.
 */
using System;
using System.Collections;
using Braveland.Book2.GameData;
using Braveland.GameData;
using RalteNex;
using UnityEngine;

namespace Braveland.Book2
{
	public class BattlePlayer : global::BattlePlayer
	{
		public int maxMana;
		public int mana;
		public Spell[] availableSpells;

		/// <summary>
		/// Set by Initialize when at least one spell slot is filled; hasSpecialButton reports it.
		/// </summary>
		private bool _hasSpells;
		private RageButton _specialButton;
		/// <summary>
		/// Casts left this turn. StartNewTurn resets it to spellsPerTurn and ConsumeSpell lowers
		/// it, so with spellsPerTurn 2 a player can cast twice in a turn if mana allows.
		/// </summary>
		private int _spellsAvailable;

		public int spellsPerTurn = 1;

		public override bool hasSpecialButton
		{
			get { return _hasSpells; }
		}

		public override bool isSpecialButtonAvailable
		{
			get { return _spellsAvailable > 0; }
		}

		public WizardSpellsPopup currentSpellsPopup { get; private set; }

		public override void Initialize(RageButton specialButton)
		{
			_specialButton = specialButton;
			_hasSpells = false;
			if (availableSpells != null)
			{
				for (int i = 0; i < availableSpells.Length; i++)
				{
					// The Unity object test skips empty slots, so gaps in the array are allowed.
					if (availableSpells[i])
					{
						_hasSpells = true;
						availableSpells[i].SetPlayer(this);
						availableSpells[i].Initialize();
					}
				}
			}
		}

		public override void RefreshSpecialButton()
		{
			// The button shows the raw mana count, not a share of maxMana.
			_specialButton.value = mana;
		}

		public override IEnumerator ProcessSpecialButton(WaitingForPlayerActionState state)
		{
			var scene = state.scene;
			// The popup is built from a resource prefab; its select and close callbacks hand the
			// outcome to the waiting state rather than acting here.
			var popup = (Instantiate(Resources.Load("Book 2/Prefabs/WizardSpellsPopup"), new Vector3(0, 0, 20),
				Quaternion.identity) as GameObject).GetComponent<WizardSpellsPopup>();
			popup.spells = availableSpells;
			popup.maxMana = maxMana;
			popup.currentMana = mana;
			popup.select = p => { state.OnPlayerSpellSelect(p.selectedSpell); };
			popup.close = p => { state.OnPlayerSpecialClose(); };
			currentSpellsPopup = popup;
			state.Wait();
			// skipPhase is cleared first, so only a request made during the SpecialPopupStart
			// tutorial phase can dismiss the popup below.
			scene.skipPhase = false;
			if (scene.tutorial != null)
			{
				// While ProcessPhase returns true, the coroutine waits one frame at a time.
				while (scene.tutorial.ProcessPhase(scene, BattleTutorialPhase.SpecialPopupStart))
				{
					yield return null;
				}
			}
			if (scene.skipPhase)
			{
				// On a tutorial skip the popup is destroyed at once and the reference cleared, so
				// currentSpellsPopup never points at a destroyed popup.
				Destroy(popup.gameObject);
				currentSpellsPopup = null;
				state.Wait();
			}
		}

		public override bool CheckSpellAvailable(Spell spell)
		{
			// A cast needs both a remaining cast this turn and enough mana; mana equal to the cost
			// is enough.
			return _spellsAvailable > 0 && !(mana < spell.GetCost());
		}

		public override void ConsumeSpell(Spell spell)
		{
			mana -= spell.GetCost();
			_spellsAvailable--;
		}

		public override IEnumerator StartNewTurn()
		{
			// The allowance resets every turn, even when mana is already full.
			_spellsAvailable = spellsPerTurn;
			if (mana < maxMana)
			{
				var v = mana;
				// Regeneration is 1 per turn, or 2 with WisdomConcentration, capped at maxMana:
				// mana 9 of 10 with the skill becomes 10, not 11.
				mana = Mathf.Min(mana + (Braveland.Book2.GameData.Player.Current.Skills.Contains("WisdomConcentration") ? 2 : 1), maxMana);
				if (side == PlayerSide.Human && hasSpecialButton)
				{
					// Only a human side with spells gets the animation coroutine; every other path
					// returns null.
					return VisualizeManaAdd(v, mana);
				}
			}
			return null;
		}

		public override void AddCreatureEffects(CreatureStack stack)
		{
			var dw = Braveland.Book2.GameData.Player.Current;
			if (dw.Skills.Contains("MightArrows") && stack.creature.isShooter)
			{
				stack.effects.Add(new CriticalEffect());
			}
			if (dw.Skills.Contains("IceFury") && stack.creature.metadata.className == "Elementalist")
			{
				stack.effects.Add(new DamageEffect(0.2f));
			}
			if (dw.Skills.Contains("NatureChild") && stack.creature.metadata.className == "Ent")
			{
				var attributes = stack.creature.attributes;
				// extraHp keeps the gap between current and old maximum hit points, so damage
				// taken survives the raise: max 50 and hit points 40 give extraHp -10, a new max
				// of 55 and hit points 45, never below 1.
				var extraHp = stack.hitPoints - attributes.maxHitPoints;
				attributes.maxHitPoints = Mathf.FloorToInt(1.1f * attributes.maxHitPoints);
				stack.SetAttributesDirty();
				stack.hitPoints = Mathf.Max(1, extraHp + attributes.maxHitPoints);
			}
			if (dw.Skills.Contains("MightAthletics") && (stack.creature.metadata.className == "Monk" ||
				stack.creature.metadata.className == "Smith"))
			{
				stack.effects.Add(new DamageEffect(0.1f));
			}
			if (dw.Skills.Contains("MightShield") && stack.creature.isShooter)
			{
				var action = stack.creature.defaultAction as ActionRanged;
				// MightShield removes a ranged attack's proximity penalty by lifting any factor
				// below 1 to 1; higher factors are left alone.
				if (action && action.proximityDamageFactor < 1f)
				{
					action.proximityDamageFactor = 1f;
				}
			}
		}

		/// <summary>
		/// Plays the button's rage animation with the mana delta set on its counter, for example 2
		/// when mana goes from 4 to 6. It yields each frame until the sequence finishes, then
		/// releases it.
		/// </summary>
		private IEnumerator VisualizeManaAdd(int from, int to)
		{
			var aniSeq = AnimationSequence.Acquire();
			var ani = AnimationBase.GetAnimation(_specialButton.generateRageAnimation);
			var c = ani.GetComponent<ManaCounterAnimation>();
			if (c)
			{
				c.delta = to - from;
			}
			aniSeq.Play(ani);
			while (!aniSeq.CheckFinished())
			{
				yield return null;
			}
			aniSeq.Release();
		}

		#region Nested classes

		/// <summary>
		/// Shared base for the skill effects: no id, always active, mechanics type and no
		/// indication on the stack.
		/// </summary>
		private abstract class SkillEffect : CreatureStackEffect
		{
			public override string id
			{
				get { return null; }
			}

			public override bool isActive
			{
				get { return true; }
			}

			public override CreatureStackEffectType type
			{
				get { return CreatureStackEffectType.Mechanics; }
			}

			public override CreatureStackEffectIndication GetIndication()
			{
				return CreatureStackEffectIndication.None;
			}
		}

		private sealed class CriticalEffect : SkillEffect
		{
			public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
			{
				// Doubles the critical percent of every hit this stack deals.
				damage.criticalPercent *= 2;
			}
		}

		private sealed class DamageEffect : SkillEffect
		{
			private float _bonus;

			public DamageEffect(float bonus)
			{
				_bonus = bonus;
			}

			/// <summary>
			/// The bonus is added, not multiplied, so 0.2 raises a damage factor of 1 to 1.2.
			/// </summary>
			public override void Affect(CreatureAttributes attributes)
			{
				attributes.damageFactor += _bonus;
			}
		}
		#endregion
	}
}
