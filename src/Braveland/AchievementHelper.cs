using System;
using Braveland.GameData;
using LitJson;

namespace Braveland
{
	/// <summary>
	/// Turns game events into achievements (the abilities unlocked by variables, the schools of the
	/// spells learned, the endings seen) and counts others in the slot's Progress (fire arrow damage,
	/// chests picked, units inspired), which nothing here turns into an achievement.
	/// </summary>
	public static class AchievementHelper
	{
		/// <summary>The two endings of the wizard's story; seeing both earns "directors_cut".</summary>
		public static readonly string[] WizardEndings = new string[] { "wizard_ending_1", "wizard_ending_2" };

		/// <summary>The creatures' special abilities that the story unlocks; all of them earn "to_arms".</summary>
		static readonly string[] AbilityFlags = new string[] {
			Flags.NeophyteSpecial,
			Flags.ArcherIceSpecial,
			Flags.SmithSpecial,
			Flags.MonkSpecial,
			Flags.ElementalistSpecial,
			Flags.MageSpecial,
			Flags.EntSpecial
		};

		/// <summary>
		/// Spell schools by the start of the spell's name after its owner (e.g. "Wizard.IceArrow.Up"
		/// is of the Ice school); knowing a spell of a school earns "magic_&lt;school&gt;", knowing
		/// spells of 1, 2 and 3 schools earns "magic_1" to "magic_3".
		/// </summary>
		static readonly string[] Schools = new string[] { "Ice", "Nature", "Fire" };

		const string EndingsKey = "endings";

		/// <summary>Re-reads the ability variables after one of them was set.</summary>
		public static void CheckVariables()
		{
			var variables = Save.Current.Variables.Data;
			int unlocked = 0;
			for (int i = 0; i < AbilityFlags.Length; i++)
				if (variables.Bool(AbilityFlags[i]))
					unlocked++;
			if (unlocked > 0)
				AchievementManager.ReportAchievement("to_arms", unlocked / (float)AbilityFlags.Length);
		}

		/// <summary>Counts the damage dealt by the fire arrow spell.</summary>
		public static void FireArrowDamage(int damage)
		{
			if (damage > 0)
				Save.Current.Progress.fireArrowDamageDealt += damage;
		}

		/// <summary>A spell was learned (or was known already): checks the spell schools known.</summary>
		public static void LearnSpell(Spell spell)
		{
			if (spell)
				CheckSpells();
		}

		/// <summary>Counts the chests picked in battles.</summary>
		public static void PickChest()
		{
			Save.Current.Progress.chestsPicked++;
		}

		/// <summary>
		/// Makes the stored achievements whole at the main menu: derives those earned from data of
		/// all slots (the endings seen) and hands everything to the service when signed in.
		/// </summary>
		public static void RepairAchievements()
		{
			CheckEndings();
			AchievementManager.SyncAll();
		}

		/// <summary>Records an ending of the story as seen (one of WizardEndings).</summary>
		public static void ShowEnding(string ending)
		{
			if (string.IsNullOrEmpty(ending))
				return;
			var achievements = Achievements.Current;
			var endings = achievements.extra.EnsureArray(EndingsKey);
			for (int i = 0; i < endings.Count; i++)
				if (endings.String(i) == ending)
				{
					CheckEndings();
					return;
				}
			endings.Add(ending);
			achievements.Save();
			CheckEndings();
		}

		/// <summary>Counts the units inspired by the inspiration spell.</summary>
		public static void UnitsInspired(int count)
		{
			if (count > 0)
				Save.Current.Progress.unitsInspired += count;
		}

		/// <summary>
		/// A battle was won: checks what its rewards may have unlocked.
		/// </summary>
		public static void WinBattle()
		{
			CheckVariables();
			CheckSpells();
		}

		static void CheckSpells()
		{
			var spells = Save.Current.Player.Spells;
			int schools = 0;
			for (int s = 0; s < Schools.Length; s++)
			{
				bool known = false;
				for (int i = 0; i < spells.Length && !known; i++)
					known = spells[i] != null && spells[i].Spell && GetSchool(spells[i].Spell.className) == Schools[s];
				if (!known)
					continue;
				schools++;
				AchievementManager.ReportAchievement("magic_" + Schools[s].ToLowerInvariant());
			}
			for (int n = 1; n <= schools && n <= 3; n++)
				AchievementManager.ReportAchievement("magic_" + n);
		}

		/// <summary>"Wizard.IceArrow.Up" → "Ice"; null when the name names no school.</summary>
		static string GetSchool(string className)
		{
			if (string.IsNullOrEmpty(className))
				return null;
			var parts = className.Split('.');
			var name = parts.Length > 1 ? parts[1] : parts[0];
			for (int i = 0; i < Schools.Length; i++)
				if (name.StartsWith(Schools[i], StringComparison.Ordinal))
					return Schools[i];
			return null;
		}

		static void CheckEndings()
		{
			var endings = Achievements.Current.extra.Array(EndingsKey);
			if (endings == null)
				return;
			for (int e = 0; e < WizardEndings.Length; e++)
			{
				bool seen = false;
				for (int i = 0; i < endings.Count && !seen; i++)
					seen = endings.String(i) == WizardEndings[e];
				if (!seen)
					return;
			}
			AchievementManager.ReportAchievement("directors_cut");
		}
	}
}
