/*
 * Holds game balance data and lookups: difficulty scaling with leadership-based interpolation,
 * dungeon level selection and power estimates, unit placement and battle danger tables, attribute
 * descriptors, and flag-name constants. The methods compute only from their own fields, the
 * player's level, creature metadata and localization lookups.
 */
using RalteNex;
using UnityEngine;

namespace Braveland.GameData
{
	public struct DifficultyInfo
	{
		public float armyFactor;
		public int armyExtraMinLeadership;
		public int armyExtraMaxLeadership;
		public float armyExtraMinFactor;
		public float armyExtraMaxFactor;

		/// <summary>
		/// Points must be in ascending leadership order for the interpolation below to pick the
		/// right pair.
		/// </summary>
		public DifficultyExtraInfo[] leadershipExtra;

		public float goldIncomeFactor;
		public float compensationFactor;
		public float healingCostFactor;
		public float dungeonGoldFactor;
		public float dungeonXPFactor;

		/// <summary>
		/// Piecewise-linear lookup that returns the first or last extra outside the points' range
		/// and interpolates between neighbouring points inside it. E.g. points (10, 0.1) and (20,
		/// 0.3) with leadership 15 give t = 0.5 and 0.2. Null or empty data gives 0.
		/// </summary>
		public float GetArmyExtraFactorForLeadership(int leadership)
		{
			if (leadershipExtra == null || leadershipExtra.Length == 0) return 0.0f;
			if (leadership <= leadershipExtra[0].leadership) return leadershipExtra[0].extra;
			if (leadership >= leadershipExtra[leadershipExtra.Length - 1].leadership) return leadershipExtra[leadershipExtra.Length - 1].extra;
			for (var i = leadershipExtra.Length - 2; i >= 0; --i)
			{
				if (leadership >= leadershipExtra[i].leadership)
				{
					return Mathf.Lerp(
						leadershipExtra[i].extra,
						leadershipExtra[i + 1].extra,
						(float) (leadership - leadershipExtra[i].leadership) / (leadershipExtra[i + 1].leadership - leadershipExtra[i].leadership)
					);
				}
			}
			return 0.0f;
		}
	}

	public struct DungeonInfo
	{
		public int BaseLevel;
		public DungeonLevelInfo[] Levels;
		public bool OncePerBattle;
		public int EnterLimit;

		/// <summary>
		/// Maps a player level to a level index relative to BaseLevel and clamps it to the array,
		/// e.g. BaseLevel 5 with 3 levels: level 9 gives 2, level 3 gives 0.
		/// </summary>
		public int GetDungeonForLevel(int level)
		{
			return Mathf.Clamp(level - BaseLevel, 0, Levels.Length - 1);
		}
	}

	public struct DungeonLevelInfo
	{
		public string[][] Units;
		public int MinLeadership;
		public int MaxLeadership;

		/// <summary>
		/// Each unit adds the mean of its min and max leadership budgets divided by its leadership,
		/// times its leadership and coolness; the sum is divided by the number of groups, not
		/// units.
		/// </summary>
		public float CalculateAveragePower()
		{
			var power = 0.0f;
			for (var i = 0; i < Units.Length; ++i)
			{
				for (var j = 0; j < Units[i].Length; ++j)
				{
					var meta = CreatureMetadata.Find(Units[i][j]);
					power += 0.5f * (MinLeadership / meta.leadership + MaxLeadership / meta.leadership) * meta.leadership * meta.coolness;
				}
			}
			return power / Units.Length;
		}
	}

	public static class Tables
	{
		/// <summary>
		/// Row n-1 gives the positions used for n units, e.g. 3 units go to positions 3, 0 and 4;
		/// row 0 holds a single 0.
		/// </summary>
		public static readonly int[][] UnitPlacement = new int[][]
		{
			new int[1],
			new int[] {1, 2},
			new int[] {3, 0, 4},
			new int[] {3, 1, 2, 4},
			new int[] {3, 1, 0, 2, 4},
			new int[] {5, 3, 1, 2, 4, 6},
			new int[] {5, 3, 1, 0, 2, 4, 6}
		};

		public const float SpeedModeFactor = 1.7f;

		public struct BattleDangerInfo
		{
			public string icon;
			public float factor;
		}

		/// <summary>
		/// The fifth entry sets no factor, so it stays at the default 0.
		/// </summary>
		public static readonly BattleDangerInfo[] BattleDanger = new BattleDangerInfo[]
		{
			new BattleDangerInfo() { icon = "icon_battle_1", factor = 0.6f },
			new BattleDangerInfo() { icon = "icon_battle_2", factor = 0.85f },
			new BattleDangerInfo() { icon = "icon_battle_3", factor = 1.05f },
			new BattleDangerInfo() { icon = "icon_battle_4", factor = 1.3f },
			new BattleDangerInfo() { icon = "icon_battle_5" },
		};

		public const int StoryPlayerSlotCount = 5;
		public const int StoryMaxStars = 15;

		public const int DifficultiesCount = 3;

		public const int MinBattleGoldPerLevel = 11;
		public const int MinRetreatRounds = 1;

		/// <summary>
		/// E.g. a level 4 player gets 44.
		/// </summary>
		public static int GetMinBattleGold(Player player)
		{
			return player.Level * MinBattleGoldPerLevel;
		}

		public struct AttributeInfo
		{
			public string Id;
			public string Icon;
			/// <summary>
			/// Looks up keys of the form "Attributes.&lt;Id&gt;.Title", e.g.
			/// "Attributes.Attack.Title".
			/// </summary>
			public string GetLocalizedTitle()
			{
				return Localization.GetMessage("Attributes." + Id + ".Title");
			}
			public string GetLocalizedDescription()
			{
				return Localization.GetMessage("Attributes." + Id + ".Description");
			}
		}

		public static readonly AttributeInfo[] Attributes = new AttributeInfo[]
		{
			new AttributeInfo() { Id = "Leadership", Icon = "icon_leadership" },
			new AttributeInfo() { Id = "Attack", Icon = "icon_attack" },
			new AttributeInfo() { Id = "Endurance", Icon = "icon_endurance" },
			new AttributeInfo() { Id = "Spirit", Icon = "icon_spirit" },
			new AttributeInfo() { Id = "Knowledge", Icon = "icon_knowledge" },
			new AttributeInfo() { Id = "Wisdom", Icon = "icon_wisdom" }
		};
	}

	public class FlagAttribute : PropertyAttribute
	{

	}

	public static class Flags
	{
		//special abilities
		public const string ArcherSpecial = "ArcherSpecialEnabled";
		public const string ScoutSpecial = "ScoutSpecialEnabled";
		public const string HealerSpecial_Arena = "HealerSpecialEnabled.Arena";
		public const string FootmanSpecial = "FootmanSpecialEnabled";
		public const string KnightSpecial = "KnightSpecialEnabled";
		public const string ArbalesterSpecial_Arena = "ArbalesterSpecialEnabled.Arena";
		public const string NeophyteSpecial = "NeophyteSpecialEnabled";
		public const string ArcherIceSpecial = "ArcherIceSpecialEnabled";
		public const string SmithSpecial = "SmithSpecialEnabled";
		public const string MonkSpecial = "MonkSpecialEnabled";
		public const string ElementalistSpecial = "ElementalistSpecialEnabled";
		public const string MageSpecial = "MageSpecialEnabled";
		public const string EntSpecial = "EntSpecialEnabled";
		public const string ShipboySpecial = "ShipboySpecialEnabled";
		public const string PirateSpecial = "PirateSpecialEnabled";
		public const string PirateGirlSpecial = "PirateGirlSpecialEnabled";
		public const string CookSpecial = "CookSpecialEnabled";
		public const string PossessedSpecial = "PossessedSpecialEnabled";
		public const string CannoneerSpecial = "CannoneerSpecialEnabled";
		public const string ToughGuySpecial = "ToughGuySpecialEnabled";

		/// <summary>
		/// Four of the ability flags above.
		/// </summary>
		public static readonly string[] StoryAbilities = new string[]
		{
			Flags.ArcherSpecial,
			Flags.ScoutSpecial,
			Flags.FootmanSpecial,
			Flags.KnightSpecial
		};
	}
}
