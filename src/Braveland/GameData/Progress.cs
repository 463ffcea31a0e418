/*
 * Holds a player's campaign progress (tutorial state, encountered creatures, battle counters and
 * difficulty) and converts it to and from a LitJson object for the save. Difficulty is clamped to
 * 0..2 on every write path. A separate minimum difficulty records the lowest level reached and
 * reads as the current difficulty until it is first set. ToElementary writes optional fields only
 * when they hold something. FromElementary resets every field, so a load replaces the state rather
 * than merging into it.
 */
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace Braveland.GameData
{
	public class Progress
	{
		public const string Id = "Progress";

		public bool disableTutorial { get; set; }

		public HashSet<string> completedTutorials { get; private set; }

		public HashSet<string> encounteredCreatures { get; private set; }

		public int consecutiveLosses { get; set; }

		public int difficultyFallbackSkipped { get; set; }

		public int chestsPicked { get; set; }

		public int speedUsed { get; set; }

		public int armorUsed { get; set; }

		public int unitsInspired { get; set; }

		public int fireArrowDamageDealt { get; set; }

		private int _difficulty;
		public int difficulty
		{
			get
			{
				return _difficulty;
			}
			set
			{
				// Clamps silently, e.g. setting 5 stores 2; the minimum is not touched, so call
				// UpdateMinDifficulty after lowering difficulty.
				_difficulty = Mathf.Clamp(value, 0, 2);
			}
		}

		/// <summary>
		/// Null until InitializeDifficulty, UpdateMinDifficulty or a load containing
		/// "minDifficulty" sets it.
		/// </summary>
		private int? _minDifficulty;
		public int minDifficulty
		{
			get
			{
				return _minDifficulty ?? _difficulty;
			}
		}

		public string DataId
		{
			get
			{
				return Id;
			}
		}

		public Progress()
		{
			encounteredCreatures = new HashSet<string>();
			completedTutorials = new HashSet<string>();
		}

		/// <summary>
		/// Sets current and minimum to the same clamped value and restarts the minimum record, e.g.
		/// 3 sets both to 2.
		/// </summary>
		public void InitializeDifficulty(int difficulty)
		{
			difficulty = Mathf.Clamp(difficulty, 0, 2);
			_difficulty = difficulty;
			_minDifficulty = difficulty;
		}

		/// <summary>
		/// Lowers the recorded minimum to the current difficulty and returns true when it was unset
		/// or higher; e.g. min 2 with difficulty 1 gives min 1 and true, and a second call then
		/// gives false.
		/// </summary>
		public bool UpdateMinDifficulty()
		{
			if (!_minDifficulty.HasValue || _difficulty < _minDifficulty.Value)
			{
				_minDifficulty = _difficulty;
				return true;
			}
			return false;
		}

		public virtual JValue ToElementary()
		{
			var data = new JObject
			{
				{ "disableTutorial", disableTutorial },
				{ "consecutiveLosses", consecutiveLosses },
				{ "difficulty", _difficulty },
				{ "difficultyFallbackSkipped", difficultyFallbackSkipped },
				{ "chestsPicked", chestsPicked },
				{ "speedUsed", speedUsed },
				{ "armorUsed", armorUsed },
				{ "unitsInspired", unitsInspired },
				{ "fireArrowDamageDealt", fireArrowDamageDealt }
			};
			// Left out while unset, so a later load leaves it null and minDifficulty keeps
			// following difficulty.
			if (_minDifficulty != null)
			{
				data.Add("minDifficulty", _minDifficulty.Value);
			}
			// Blank or whitespace names are dropped, and the key is omitted when none remain;
			// FromElementary then treats the missing array as empty.
			if (encounteredCreatures.Count > 0)
			{
				var creatures = new JArray(encounteredCreatures.Count);
				foreach (var creature in encounteredCreatures)
				{
					if (!PPText.IsNullOrWhiteSpace(creature))
					{
						creatures.Add(creature);
					}
				}
				if (creatures.Count > 0)
				{
					data["encounteredCreatures"] = creatures;
				}
			}
			if (completedTutorials.Count > 0)
			{
				var tutorials = new JArray(completedTutorials.Count);
				foreach (var tutorial in completedTutorials)
				{
					if (!PPText.IsNullOrWhiteSpace(tutorial))
					{
						tutorials.Add(tutorial);
					}
				}
				if (tutorials.Count > 0)
				{
					data["completedTutorials"] = tutorials;
				}
			}
			return data;
		}

		public virtual void FromElementary(JValue data)
		{
			disableTutorial = data.Bool("disableTutorial");
			consecutiveLosses = data.Int("consecutiveLosses");
			// A missing difficulty defaults to 1, and stored values outside 0..2 are clamped.
			_difficulty = Mathf.Clamp(data.Int("difficulty", 1), 0, 2);
			// Reset first so a save without the key does not keep the minimum from the previously
			// loaded data.
			_minDifficulty = null;
			if (!data.IsNull("minDifficulty"))
			{
				_minDifficulty = Mathf.Clamp(data.Int("minDifficulty"), 0, 2);
			}
			difficultyFallbackSkipped = data.Int("difficultyFallbackSkipped");
			chestsPicked = data.Int("chestsPicked");
			speedUsed = data.Int("speedUsed");
			armorUsed = data.Int("armorUsed");
			unitsInspired = data.Int("unitsInspired");
			fireArrowDamageDealt = data.Int("fireArrowDamageDealt");
			// Both sets are cleared before filling, so entries from earlier data never survive a
			// load.
			encounteredCreatures.Clear();
			var creatures = data.Array("encounteredCreatures");
			if (creatures != null)
			{
				foreach (var creature in creatures)
				{
					var c = creature.String();
					if (!PPText.IsNullOrWhiteSpace(c))
					{
						encounteredCreatures.Add(c);
					}
				}
			}
			completedTutorials.Clear();
			var tutorials = data.Array("completedTutorials");
			if (tutorials != null)
			{
				foreach (var tutorial in tutorials)
				{
					var c = tutorial.String();
					if (!PPText.IsNullOrWhiteSpace(c))
					{
						completedTutorials.Add(c);
					}
				}
			}
		}
	}
}
