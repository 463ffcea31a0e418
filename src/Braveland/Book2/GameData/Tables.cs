/*
 * Holds the game's fixed balance data as static arrays and constants: three difficulty presets,
 * the selectable player attributes and item slots, per-level XP and leadership thresholds, a skill
 * tree, spell upgrades keyed by skill, and three dungeons. The tables link to each other only by
 * strings. A skill's DependsOn names another skill Id, its Variable is one of three branch
 * constants, and each spell upgrade names a skill Id along with spell names. Nothing here computes
 * a value, so renaming a skill Id means editing every entry that names it.
 */
using System;
using Braveland;
using Braveland.Book2;
using Braveland.GameData;

namespace Braveland.Book2.GameData
{
	/// <summary>
	/// Store all constant game data here.
	/// </summary>
	public static class Tables
	{		
		/// <summary>
		/// Three presets. Across them, armyFactor rises (0.7, 0.9, 1) while goldIncomeFactor,
		/// compensationFactor and dungeonXPFactor fall, and healingCostFactor and dungeonGoldFactor
		/// stay the same. In the second and third presets, leadershipExtra lists ascending
		/// leadership thresholds, most of them equal to Leadership values in Levels. Thresholds
		/// that give no extra leave it unset.
		/// </summary>
		public static readonly DifficultyInfo[] Difficulties =
			new DifficultyInfo[] {
				new DifficultyInfo {
					// The only preset with no leadershipExtra table, and the one with the highest
					// dungeonXPFactor (0.5).
					armyFactor = 0.7f,
					goldIncomeFactor = 0.4f,
					healingCostFactor = 0.19f,
					compensationFactor = 0.2f,
					dungeonGoldFactor = 1f,
					dungeonXPFactor = 0.5f
				},
				new DifficultyInfo {
					armyFactor = 0.9f,
					goldIncomeFactor = 0.31f,
					healingCostFactor = 0.19f,
					compensationFactor = 0.15f,
					leadershipExtra = new DifficultyExtraInfo[] {
						new DifficultyExtraInfo { leadership = 50 },
						new DifficultyExtraInfo { leadership = 260 },
						new DifficultyExtraInfo { leadership = 320 },
						new DifficultyExtraInfo { leadership = 400, extra = 0.2f },
						new DifficultyExtraInfo { leadership = 620, extra = 0.2f },
						new DifficultyExtraInfo { leadership = 760, extra = 0.1f },
						new DifficultyExtraInfo { leadership = 920, extra = 0.1f },
						new DifficultyExtraInfo { leadership = 1200, extra = 0.1f },
					},
					dungeonGoldFactor = 1f,
					dungeonXPFactor = 0.3f
				},
				new DifficultyInfo {
					armyFactor = 1f,
					goldIncomeFactor = 0.22f,
					healingCostFactor = 0.19f,
					compensationFactor = 0.04f,
					leadershipExtra = new DifficultyExtraInfo[] {
						new DifficultyExtraInfo { leadership = 50 },
						new DifficultyExtraInfo { leadership = 220, extra = 0.04f },
						new DifficultyExtraInfo { leadership = 260, extra = 0.08f },
						new DifficultyExtraInfo { leadership = 320, extra = 0.12f },
						new DifficultyExtraInfo { leadership = 400, extra = 0.18f },
						new DifficultyExtraInfo { leadership = 500, extra = 0.26f },
						new DifficultyExtraInfo { leadership = 620, extra = 0.35f },
						new DifficultyExtraInfo { leadership = 760, extra = 0.43f },
						new DifficultyExtraInfo { leadership = 920, extra = 0.48f },
						new DifficultyExtraInfo { leadership = 1100, extra = 0.54f },
					},
					dungeonGoldFactor = 1f,
					dungeonXPFactor = 0.15f
				}
			};
		
		/// <summary>
		/// Five attributes in this order. The skill callbacks below index Player.AttributeBonuses
		/// with the same enum.
		/// </summary>
		public static readonly PlayerAttribute[] AvailableAttributes = new PlayerAttribute[] {
			PlayerAttribute.Leadership,
			PlayerAttribute.Attack,
			PlayerAttribute.Endurance,
			PlayerAttribute.Wisdom,
			PlayerAttribute.Knowledge
		};

		public static PlayerItemSlot[] ItemSlots = {
			PlayerItemSlot.Helmet,
			PlayerItemSlot.Weapon,
			PlayerItemSlot.Belt,
			PlayerItemSlot.Armor
		};		
		
		/// <summary>
		/// One entry per level, with index 0 holding level 1, so level n sits at index n - 1. XP
		/// and Leadership rise with every entry. XP jumps fivefold from level 10 (60000) to level
		/// 11 (300000), then threefold to level 12. Levels 1 and 2 leave MonsterPower unset.
		/// </summary>
		public static readonly LevelInfo[] Levels = new LevelInfo[] {
			// Level 1
			new LevelInfo {
				XP = 0,
				Leadership = 0
			},

			// Level 2
			new LevelInfo {
				XP = 200,
				Leadership = 200
			},

			// Level 3
			new LevelInfo {
				XP = 1000,
				Leadership = 220,
				MonsterPower = 100
			},

			// Level 4
			new LevelInfo {
				XP = 2700,
				Leadership = 260,
				MonsterPower = 200
			},

			// Level 5
			new LevelInfo {
				XP = 5000,
				Leadership = 320,
				MonsterPower = 260
			},

			// Level 6
			new LevelInfo {
				XP = 10000,
				Leadership = 400,
				MonsterPower = 350
			},

			// Level 7
			new LevelInfo {
				XP = 16000,
				Leadership = 500,
				MonsterPower = 480
			},

			// Level 8
			new LevelInfo {
				XP = 25000,
				Leadership = 620,
				MonsterPower = 600
			},

			// Level 9
			new LevelInfo {
				XP = 40000,
				Leadership = 760,
				MonsterPower = 780
			},
			
			// Level 10
			new LevelInfo {
				XP = 60000,
				Leadership = 920,
				MonsterPower = 1000
			},
			
			// Level 11
			new LevelInfo {
				XP = 300000,
				Leadership = 1100,
				MonsterPower = 1150
			},
			
			// Level 12
			new LevelInfo {
				XP = 900000,
				Leadership = 1300,
				MonsterPower = 1280
			},
		};
		
		/// <summary>
		/// Levels holds twelve entries, at indices 0 to 11.
		/// </summary>
		public const int MaxLevel = 11;
		public const int SkillPointsPerLevel = 3;
		
		/// <summary>
		/// One node of the skill tree. Id is unique across Skills, and Cost is a whole number of
		/// points.
		/// </summary>
		public struct SkillInfo{
			public string Id;
			public int Cost;
			/// <summary>
			/// Null for a root skill, because its initializer below omits it.
			/// </summary>
			public string DependsOn;
			/// <summary>
			/// Null for the Might and Wisdom skills, which set no branch key.
			/// </summary>
			public string Variable;
			/// <summary>
			/// Callback that takes the Player; left null on thirteen of the twenty skills.
			/// </summary>
			public Action<Player> OnAchieve;
		}
		
		/// <summary>
		/// Branch keys stored in SkillInfo.Variable. Each Fire, Ice or Nature skill carries the key
		/// of its own branch.
		/// </summary>
		public const string EnableFireBranch = "enableFireBranch";
		public const string EnableNatureBranch = "enableNatureBranch";
		public const string EnableIceBranch = "enableIceBranch";
		
		/// <summary>
		/// Twenty skills in five groups of four: Fire, Ice, Nature, Might and Wisdom. Every
		/// DependsOn names an Id listed earlier in the array, so a prerequisite always comes before
		/// the skill that needs it. The roots are FireIron, IceCold, NatureInstinct, NatureWisdom,
		/// MightTactics and WisdomAdvanced. For example, FireInfernal2 requires FireInfernal, which
		/// requires FireIron.
		/// </summary>
		public static readonly SkillInfo[] Skills = new SkillInfo[] {
			new SkillInfo {
				// An OnAchieve either adds one to a Player attribute bonus, as here for Attack, or
				// adds a spell looked up by name.
				Id = "FireIron",		Cost = 2,
				Variable = EnableFireBranch,
				OnAchieve = p => p.AttributeBonuses[PlayerAttribute.Attack] += 1
			},
			new SkillInfo {
				Id = "FireSquall",		Cost = 5, DependsOn = "FireIron",
				Variable = EnableFireBranch,
			},
			new SkillInfo {
				Id = "FireInfernal",	Cost = 4, DependsOn = "FireIron",
				Variable = EnableFireBranch,
				OnAchieve = p => p.AddSpell(Spell.Find("Wizard.FireInfernal"))
			},
			new SkillInfo {
				Id = "FireInfernal2",	Cost = 3, DependsOn = "FireInfernal",
				Variable = EnableFireBranch,
			},
			new SkillInfo {
				Id = "IceCold",			Cost = 2,
				Variable = EnableIceBranch,
			},
			new SkillInfo {
				Id = "IceArmor",		Cost = 3, DependsOn = "IceCold",
				Variable = EnableIceBranch,
			},
			new SkillInfo {
				Id = "IceFury",			Cost = 4, DependsOn = "IceArmor",
				Variable = EnableIceBranch,
			},
			new SkillInfo {
				Id = "IceTrap",			Cost = 5, DependsOn = "IceCold",
				Variable = EnableIceBranch,
				OnAchieve = p => p.AddSpell(Spell.Find("Wizard.IceTrap"))
			},
			new SkillInfo {
				Id = "NatureInstinct",	Cost = 3,
				Variable = EnableNatureBranch,
			},
			new SkillInfo {
				Id = "NatureChild",		Cost = 4, DependsOn = "NatureInstinct",
				Variable = EnableNatureBranch,
			},
			new SkillInfo {
				Id = "NatureWisdom",	Cost = 2,
				Variable = EnableNatureBranch,
				OnAchieve = p => p.AttributeBonuses[PlayerAttribute.Knowledge] += 1
			},
			new SkillInfo {
				Id = "NatureLife",		Cost = 5, DependsOn = "NatureWisdom",
				Variable = EnableNatureBranch,
				OnAchieve = p => p.AddSpell(Spell.Find("Wizard.NatureResurrection"))
			},
			new SkillInfo {
				Id = "MightTactics",	Cost = 2,
				OnAchieve = p => p.AttributeBonuses[PlayerAttribute.Leadership] += 1
			},
			new SkillInfo {
				Id = "MightAthletics",	Cost = 5, DependsOn = "MightTactics",
			},
			new SkillInfo {
				Id = "MightShield",		Cost = 4, DependsOn = "MightTactics",
			},
			new SkillInfo {
				Id = "MightArrows",		Cost = 3, DependsOn = "MightTactics",
			},
			new SkillInfo {
				Id = "WisdomAdvanced",	Cost = 2,
				OnAchieve = p => p.AttributeBonuses[PlayerAttribute.Wisdom] += 1
			},
			new SkillInfo {
				Id = "WisdomConcentration",	Cost = 4, DependsOn = "WisdomAdvanced",
			},
			new SkillInfo {
				Id = "WisdomMaster",		Cost = 5, DependsOn = "WisdomConcentration",
			},
			new SkillInfo {
				Id = "WisdomEconomy",		Cost = 5, DependsOn = "WisdomAdvanced",
			},
		};
		
		/// <summary>
		/// Links a skill Id from Skills to a spell name and the name of its upgraded version.
		/// </summary>
		public struct SpellUpgradeInfo {
			public string Skill, Spell, Upgrade;
		}
		
		/// <summary>
		/// In every entry, Upgrade is Spell followed by ".Up". The FireInfernal2 entry upgrades
		/// Wizard.FireInfernal, the spell that FireInfernal's OnAchieve adds, and FireInfernal2
		/// depends on FireInfernal.
		/// </summary>
		public static readonly SpellUpgradeInfo[] SpellUpgrades = {
			new SpellUpgradeInfo { Skill = "IceCold", Spell = "Wizard.IceArrow", Upgrade = "Wizard.IceArrow.Up" },
			new SpellUpgradeInfo { Skill = "IceArmor", Spell = "Wizard.IceShield", Upgrade = "Wizard.IceShield.Up" },
			new SpellUpgradeInfo { Skill = "NatureInstinct", Spell = "Wizard.NatureConcentration", Upgrade = "Wizard.NatureConcentration.Up" },
			new SpellUpgradeInfo { Skill = "FireInfernal2", Spell = "Wizard.FireInfernal", Upgrade = "Wizard.FireInfernal.Up" },
			new SpellUpgradeInfo { Skill = "FireSquall", Spell = "Wizard.FireRain", Upgrade = "Wizard.FireRain.Up" },
		};
		
		/// <summary>
		/// Three dungeons with BaseLevel 1, 3 and 6, all OncePerBattle. EnterLimit is 5 for the
		/// first and 4 for the others. Each has four levels, and the MinLeadership to MaxLeadership
		/// range climbs level by level, for example from 80 to 100 up to 120 to 130 in the first
		/// dungeon.
		/// </summary>
		public static readonly DungeonInfo[] Dungeons = {
			new DungeonInfo {
				OncePerBattle = true,
				EnterLimit = 5,
				BaseLevel = 1,
				Levels = new DungeonLevelInfo[] { 
					new DungeonLevelInfo {
						// Each level holds three rows of unit names, and every row within one
						// level has the same length. In this dungeon the rows grow from two units
						// to four across the levels.
						Units = new string[][] {
							new string[] { "Peon", "ArcherVagabond" },
							new string[] { "Wulf", "Peon" },
							new string[] { "ArcherVagabond", "Wulf" }
						},
						MinLeadership = 80,
						MaxLeadership = 100
					},
					new DungeonLevelInfo {
						Units = new string[][] {
							new string[] { "Peon", "ArcherVagabond", "Peon" },
							new string[] { "Wulf", "ArcherVagabond", "Wulf" },
							new string[] { "ArcherVagabond", "Wulf", "ArcherVagabond" }
						},
						MinLeadership = 80,
						MaxLeadership = 100
					},
					new DungeonLevelInfo {
						Units = new string[][] {
							new string[] { "ArcherVagabond", "ArcherBandit", "ArcherVagabond" },
							new string[] { "Peon", "ArcherBandit", "Peon" },
							new string[] { "Wulf", "ArcherBandit", "Bandit" }
						},
						MinLeadership = 110,
						MaxLeadership = 120
					},
					new DungeonLevelInfo {
						Units = new string[][] {
							new string[] { "Peon", "ArcherVagabond", "ArcherVagabond", "Peon" },
							new string[] { "Wulf", "ArcherVagabond", "Peon", "Wulf" },
							new string[] { "Peon", "Bandit", "ArcherBandit", "Peon" },
						},
						MinLeadership = 120,
						MaxLeadership = 130
					}
				}
			},
			new DungeonInfo {
				OncePerBattle = true,
				EnterLimit = 4,
				BaseLevel = 3,
				Levels = new DungeonLevelInfo[] {
					new DungeonLevelInfo {
						// The third and fourth levels of this dungeon use identical Units and
						// differ only in their leadership range (220 to 240 versus 310 to 330).
						Units = new string[][] {
							new string[] { "GoblinYoung", "Wulf", "GoblinYoung" },
							new string[] { "Wulf", "GoblinBeer", "Wulf" },
							new string[] { "Ghost", "GhostShooter", "Ghost" }
						},
						MinLeadership = 160,
						MaxLeadership = 180
					},
					new DungeonLevelInfo {
						Units = new string[][] {
							new string[] { "GoblinYoung", "GhostShooter", "GhostShooter", "GoblinYoung" },
							new string[] { "Ghost", "WulfDire", "WulfDire", "Ghost" },
							new string[] { "WulfDire", "GoblinYoung", "WulfDire", "GoblinYoung" }
						},
						MinLeadership = 180,
						MaxLeadership = 200
					},
					new DungeonLevelInfo {
						Units = new string[][] {
							new string[] { "GoblinYoung", "GoblinSling", "GoblinBeer", "GoblinSling", "GoblinYoung" },
							new string[] { "Wulf", "GhostShooter", "WulfLeader", "GhostShooter", "Wulf" },
							new string[] { "GoblinSling", "Wulf", "WulfDire", "Wulf", "GoblinSling" }
						},
						MinLeadership = 220,
						MaxLeadership = 240
					},
					new DungeonLevelInfo {
						Units = new string[][] {
							new string[] { "GoblinYoung", "GoblinSling", "GoblinBeer", "GoblinSling", "GoblinYoung" },
							new string[] { "Wulf", "GhostShooter", "WulfLeader", "GhostShooter", "Wulf" },
							new string[] { "GoblinSling", "Wulf", "WulfDire", "Wulf", "GoblinSling" }
						},
						MinLeadership = 310,
						MaxLeadership = 330
					}
				}
			},
			new DungeonInfo {
				OncePerBattle = true,
				EnterLimit = 4,
				BaseLevel = 6,
				Levels = new DungeonLevelInfo[] {
					new DungeonLevelInfo {
						// Every row in this dungeon has five units, so its levels differ only in
						// unit names and in leadership range, which runs from 400 to 420 up to 680
						// to 700.
						Units = new string[][] {
							new string[] { "Scout", "ArcherVagabond", "Mercenary", "ArcherVagabond", "Scout" },
							new string[] { "Ghost", "Bandit", "ArcherBandit", "Bandit", "Ghost" },
							new string[] { "Scout", "ArcherVagabond", "Footman", "ArcherVagabond", "Scout" }
						},
						MinLeadership = 400,
						MaxLeadership = 420
					},
					new DungeonLevelInfo {
						Units = new string[][] {
							new string[] { "Student", "Golem", "Student", "Pyromancer", "Student" },
							new string[] { "ArcherVagabond", "Mercenary", "ArcherVagabond", "Mercenary", "ArcherVagabond" },
							new string[] { "GhostShooter", "Ghost", "GhostShooter", "Ghost", "GhostShooter" }
						},
						MinLeadership = 480,
						MaxLeadership = 500
					},
					new DungeonLevelInfo {
						Units = new string[][] {
							new string[] { "Scout", "GhostShooter", "Scout", "GhostShooter", "Scout" },
							new string[] { "GhostShooter", "Guardian", "GhostShooter", "Guardian", "GhostShooter" },
							new string[] { "Pyromancer", "Guardian", "Student", "Mercenary", "Pyromancer" },
						},
						MinLeadership = 580,
						MaxLeadership = 600
					},
					new DungeonLevelInfo {
						Units = new string[][] {
							new string[] { "Golem", "Pyromancer", "Pyromancer", "Pyromancer", "Golem" },
							new string[] { "ArcherBandit", "Scout", "Bandit", "Scout", "ArcherBandit" },
							new string[] { "GhostShooter", "Footman", "ArcherVagabond", "Guardian", "GhostShooter" },
						},
						MinLeadership = 680,
						MaxLeadership = 700
					}
				}
			}
		};
	}
}
