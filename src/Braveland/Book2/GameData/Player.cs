/*
 * Book 2 save-game player that extends the shared player with skills, skill points and a god
 * blessing flag, and builds the battle-side player from them. Skills is the set of names the
 * battle code queries. GetAttributeValue caches attribute totals from bonuses and equipped items,
 * recomputing only when either is marked dirty. CreateBattlePlayer derives mana from Wisdom and
 * copies each slotted spell, swapped for a skill upgrade and adjusted by item buffs found in
 * State. DoToElementary and DoFromElementary carry the extra fields through the JSON save.
 */
using System;
using System.Collections.Generic;
using Braveland.GameData;
using LitJson;
using RalteNex;
using UnityEngine;

namespace Braveland.Book2.GameData
{
	public class Player : Braveland.GameData.Player
	{
		public const string IceArrowItemBuffTag = "IceArrowItemBuff";
		public const string FireSpellsItemBuffTag = "FireSpellsItemBuff";
		/// <summary>
		/// Number of spell slots, which is also the base of maxMana in CreateBattlePlayer.
		/// </summary>
		public const int SpellCount = 10;

		/// <summary>
		/// Cached totals in the same order as Attributes, filled by GetAttributeValue.
		/// </summary>
		private int[] attrValues;
		private bool hasGodBlessing;

		public event EventHandler GodBlessingChanged;

		/// <summary>
		/// A zero or negative argument falls back to 5 slots or 15 stars.
		/// </summary>
		public Player(int slotCount, int maxStars) : 
			base(slotCount <= 0 ? 5 : slotCount, maxStars <= 0 ? 15 : maxStars, SpellCount)
		{
			Configure(Tables.AvailableAttributes, Tables.Levels, Tables.Difficulties, Tables.ItemSlots, Tables.Dungeons);
			Skills = new HashSet<string>();
			attrValues = new int[Attributes.Length];
		}

		public static Player Current
		{
			get { return (Player)Save.Current.Player; }
		}

		public int AvailableSkillPoints { get; set; }

		public HashSet<string> Skills { get; private set; }

		public bool HasGodBlessing
		{
			get { return hasGodBlessing; }
			set
			{
				// Assigning the current value raises no event.
				if (hasGodBlessing == value)
				{
					return;
				}
				hasGodBlessing = value;
				if (GodBlessingChanged != null)
				{
					GodBlessingChanged(this, EventArgs.Empty);
				}
			}
		}

		public int GetSkillPointsToLevelUp(int level)
		{
			// Always 3, whatever the level.
			return 3;
		}

		public bool LevelUp(int skillPoints)
		{
			if (!BeginLevelUp())
			{
				return false;
			}
			// Negative grants count as 0; if BeginLevelUp refuses, points stay unchanged and false
			// is returned.
			AvailableSkillPoints += Mathf.Max(0, skillPoints);
			EndLevelUp();
			return true;
		}

		public override global::BattlePlayer CreateBattlePlayer(GameObject gameObject)
		{
			var r = gameObject.AddComponent<BattlePlayer>();
			// Mana is SpellCount plus Wisdom, so Wisdom 3 gives 13, and the battle starts with
			// full mana.
			r.maxMana = SpellCount + GetAttributeValue(PlayerAttribute.Wisdom);
			r.mana = r.maxMana;
			r.spellsPerTurn = Skills.Contains("WisdomMaster") ? 2 : 1;
			r.availableSpells = new Spell[SpellCount];
			var t = gameObject.transform;
			for (int i = 0; i < SpellCount; i++)
			{
				if (Spells[i] != null && Spells[i].Spell != null)
				{
					// Each filled slot is instantiated, parented under the battle player's object
					// and then adjusted for item buffs.
					r.availableSpells[i] = UnityEngine.Object.Instantiate(ResolveSpellUpgrade(Spells[i].Spell)) as Spell;
					r.availableSpells[i].transform.parent = t;
					CheckSpellModification(r.availableSpells[i]);
				}
			}
			return r;
		}

		public override int GetAttributeValue(PlayerAttribute attr)
		{
			int i = Array.IndexOf(Attributes, attr);
			if (i < 0)
			{
				return 0;
			}
			// Totals are rebuilt from AttributeBonuses plus each equipped item's bonuses only when
			// either is dirty; bonuses for attributes missing from Attributes are ignored.
			if (AttributeBonuses.IsDirty || equippedItemsDirty)
			{
				AttributeBonuses.IsDirty = false;
				equippedItemsDirty = false;
				for (int j = 0; j < Attributes.Length; j++)
				{
					attrValues[j] = AttributeBonuses[Attributes[j]];
				}
				for (int j = 0; j < ItemSlots.Length; j++)
				{
					var item = GetEquippedItem(ItemSlots[j]);
					if (item == null || item.attributeBonuses == null)
					{
						continue;
					}
					foreach (var bonus in item.attributeBonuses)
					{
						int k = Array.IndexOf(Attributes, bonus.attribute);
						if (k >= 0)
						{
							attrValues[k] += bonus.value;
						}
					}
				}
			}
			int v2 = attrValues[i];
			if (attr == PlayerAttribute.Leadership)
			{
				// Leadership also gains a per-level amount from Tables.Levels, with the level
				// clamped to 1 through 11.
				int j = Mathf.Clamp(Level, 1, 11);
				v2 += Tables.Levels[j].Leadership;
			}
			return v2;
		}

		public override void NewGame()
		{
			base.NewGame();
			Skills.Clear();
			AvailableSkillPoints = 0;
		}

		protected override JObject DoToElementary()
		{
			var r = base.DoToElementary();
			r["skillPoints"] = AvailableSkillPoints;
			if (Skills.Count > 0)
			{
				var a = new JArray(Skills.Count);
				foreach (var skill in Skills)
				{
					// Blank skill names are dropped and the key is left out when none remain; the
					// blessing is written only when true.
					if (!skill.IsNullOrWhiteSpace())
					{
						a.Add(skill);
					}
				}
				if (a.Count > 0)
				{
					r["skills"] = a;
				}
			}
			if (hasGodBlessing) r["hasGodBlessing"] = true;
			return r;
		}

		protected override void DoFromElementary(JObject data)
		{
			base.DoFromElementary(data);
			AvailableSkillPoints = Mathf.Max(0, data.Int("skillPoints"));
			Skills.Clear();
			var a = data.Array("skills");
			if (a != null)
			{
				// Loading also drops blank names. A missing skills array leaves Skills empty, and
				// negative points load as 0.
				for (int i = a.Count - 1; i >= 0; i--)
				{
					string s = a.String(i);
					if (!s.IsNullOrWhiteSpace())
					{
						Skills.Add(s);
					}
				}
			}
			hasGodBlessing = data.Bool("hasGodBlessing");
		}

		private Spell ResolveSpellUpgrade(Spell spell)
		{
			for (int i = 0; i < Tables.SpellUpgrades.Length; i++)
			{
				// The first upgrade row whose spell matches and whose skill is learned wins; with
				// no match the original spell is used.
				if (spell.className == Tables.SpellUpgrades[i].Spell && Skills.Contains(Tables.SpellUpgrades[i].Skill))
				{
					return Spell.Find(Tables.SpellUpgrades[i].Upgrade);
				}
			}
			return spell;
		}

		private void CheckSpellModification(Spell spell)
		{
			// Item buffs are flags in State. The ice arrow buff scales both damage factors by
			// 1.25, so 2 becomes 2.5; the fire buff lowers the spell meta's mana cost bonus by 1.
			if (State.ContainsKey(IceArrowItemBuffTag) && spell.className.StartsWith("Wizard.IceArrow"))
			{
				var s = (IceArrowSpell)spell;
				s.minDamageFactor *= 1.25f;
				s.maxDamageFactor *= 1.25f;
			}
			if (State.ContainsKey(FireSpellsItemBuffTag) && spell.className.StartsWith("Wizard.Fire"))
			{
				var m = spell.meta as SpellMeta;
				if (m)
				{
					m.manaCostBonus -= 1;
				}
			}
		}
	}
}
