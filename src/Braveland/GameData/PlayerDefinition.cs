/*
 * Abstract player profile that keeps gold, XP and level, army slots and the pool of owned
 * creatures, learned spells, owned and equipped items, attribute bonuses and play time. A subclass
 * must call Configure before use: it supplies the attribute, level, difficulty, item-slot and
 * dungeon tables, creates AttributeBonuses and sizes the equipped-item array. NewGame resets the
 * profile, and ToElementary and FromElementary convert it to JSON and back through the overridable
 * DoToElementary and DoFromElementary. Mutators raise change events and set dirty flags, so the
 * cached army power and state dictionary are rebuilt the next time they are read. Three small
 * holder types for armies, spells and items follow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using RalteNex;
using UnityEngine;

namespace Braveland.GameData
{
	public abstract class Player
	{
		/// <summary>
		/// Each of these is raised with this player as sender and EventArgs.Empty.
		/// </summary>
		public event EventHandler GoldChanged;
		public event EventHandler XPChanged;
		public event EventHandler LevelChanged;
		public event EventHandler NotifyHeroChanged;

		public event EventHandler EquippedArmyChanged;

		/// <summary>
		/// Only the army slots, the spell array and the two lists are allocated here. The tables,
		/// Attributes, AttributeBonuses and the equipped-item array stay null until Configure runs,
		/// and NewGame, equipment access and serialization all depend on them.
		/// </summary>
		public Player(int slotCount, int maxStars, int spellCount)
		{
			SlotCount = slotCount;
			this.maxStars = maxStars;
			slots = new PlayerArmy[SlotCount];
			AvailableArmy = new List<PlayerArmy>();
			Spells = new PlayerSpell[spellCount];
			Items = new List<PlayerItem>();
		}

		public DifficultyInfo[] DifficultyTable { get; private set; }

		public DungeonInfo[] DungeonTable { get; private set; }

		public LevelInfo[] LevelTable { get; private set; }

		public int SlotCount { get; private set; }

		/// <summary>
		/// Set to the current local time by each ToElementary call. DateTime.MinValue means never
		/// saved, or a saved date that could not be parsed.
		/// </summary>
		public DateTime DateSaved { get; private set; }

		/// <summary>
		/// Parallel to ItemSlots: entry i holds the item in ItemSlots[i], or null when that slot is
		/// empty.
		/// </summary>
		private Item[] equippedItems;

		public int Gold { get; protected set; }

		private bool notifyHero;

		/// <summary>
		/// Equipped armies by slot index, with null for an empty slot. SetEquippedArmy keeps any
		/// given army object in at most one slot.
		/// </summary>
		private PlayerArmy[] slots;

		public int XP { get; private set; }

		public int Level { get; private set; }

		public List<PlayerArmy> AvailableArmy { get; private set; }

		public PlayerSpell[] Spells { get; private set; }

		public List<PlayerItem> Items { get; private set; }

		public PlayerAttribute[] Attributes { get; private set; }

		public PlayerAttributes AttributeBonuses { get; private set; }

		public PlayerItemSlot[] ItemSlots { get; private set; }

		/// <summary>
		/// Written to the save only when true.
		/// </summary>
		public bool GhostMode { get; set; }

		public abstract BattlePlayer CreateBattlePlayer(GameObject gameObject);

		public bool NotifyHero
		{
			get { return notifyHero; }
			set
			{
				// Assigning the current value raises no event.
				if (notifyHero == value)
					return;
				notifyHero = value;
				if (NotifyHeroChanged != null)
					NotifyHeroChanged(this, EventArgs.Empty);
			}
		}

		public virtual int MaxStars
		{
			get { return maxStars; }
		}

		/// <summary>
		/// Limit on the summed creature levels of equipped armies that AddCreatures allows. It is
		/// read through the virtual MaxStars, so subclasses may change the limit.
		/// </summary>
		private int maxStars;

		/// <summary>
		/// Cache flag for armyPower, set by slot changes, by count changes to equipped armies and
		/// on load.
		/// </summary>
		private bool slotsDirty = true;
		private float armyPower;

		public virtual float ArmyPower
		{
			// For each filled slot, the number of creatures counted is capped at how many the
			// hero's leadership can field. For example, with leadership 100, a creature leadership
			// of 20, a count of 8 and a coolness of 3, min(5, 8) = 5 creatures are counted and add
			// 5*3*20 = 300. The total is kept until slotsDirty is set again.
			get
			{
				if (slotsDirty)
				{
					armyPower = 0f;
					for (int i = 0; i < SlotCount; ++i)
					{
						var slot = slots[i];
						if (slot == null)
							continue;
						
						// Use hero attribute leadership to calculate the power of an army since it's not available during party selection
						var creatures = Mathf.Min(GetAttributeValue(PlayerAttribute.Leadership)/slot.Creature.leadership, slot.Count);
						armyPower += creatures*slot.Creature.coolness*slot.Creature.leadership;
					}
					slotsDirty = false;
				}
				return armyPower;
			}
		}

		public virtual float ItemsSellFactor
		{
			get { return 0.5f; }
		}

		public abstract int GetAttributeValue(PlayerAttribute attr);

		#region PALYER STATE

		protected bool equippedItemsDirty = true;
		/// <summary>
		/// Filled lazily by LoadStateInternal. The same dictionary object is cleared and refilled
		/// each time, so a reference held by a caller sees its contents replaced.
		/// </summary>
		private Dictionary<string, object> state = new Dictionary<string, object>();
		private bool stateDirty = true;

		public Dictionary<string, object> State
		{
			get
			{
				if (stateDirty)
					return LoadStateInternal();
				return state;
			}
		}

		public TimeSpan PlayTime
		{
			get
			{
				// Splits the whole-second counter into parts; 3725 seconds gives 1 h 2 min 5 s.
				// Hours may exceed 23 because the TimeSpan constructor normalizes them into days.
				var seconds = playSeconds;
				int s = seconds % 60;
				seconds /= 60;
				int m = seconds % 60;
				int h = seconds / 60;
				return new TimeSpan(h, m, s);
			}
		}

		private int playSeconds;
		private float playDelta;

		/// <summary>
		/// Accumulates fractional frame time and moves whole seconds into playSeconds. For example,
		/// 0.7 then 0.6 gives 1.3, so one second is counted and 0.3 is kept. Because the test is
		/// strictly greater than 1, an exact 1.0 stays pending until more time arrives.
		/// </summary>
		public void AdvancePlayTime(float delta)
		{
			playDelta += delta;
			while (playDelta > 1f)
			{
				--playDelta;
				++playSeconds;
			}
		}

		/// <summary>
		/// Only marks the state; the rebuild happens on the next read of State.
		/// </summary>
		protected void RefreshState()
		{
			stateDirty = true;
		}

		/// <summary>
		/// For each item slot, takes the item equipped on Save.Current.Player, and if its stateTag
		/// is not blank, adds that tag as a key with Utilities.DummyValue. Subclasses override this
		/// to add further entries.
		/// </summary>
		protected virtual void LoadState(Dictionary<string, object> state)
		{
			foreach (var slot in ItemSlots)
			{
				var equippedItem = Save.Current.Player.GetEquippedItem(slot);
				if (!equippedItem)
					continue;
				if (PPText.IsNullOrWhiteSpace(equippedItem.stateTag))
					continue;

				state[equippedItem.stateTag] = Utilities.DummyValue;
			}
		}

		private Dictionary<string, object> LoadStateInternal()
		{
			// The flag is cleared before LoadState runs, so an override that reads State gets this
			// dictionary while it is being filled instead of recursing into another rebuild.
			stateDirty = false;
			state.Clear();
			LoadState(state);
			return state;
		}

		public Item GetEquippedItem(PlayerItemSlot slot)
		{
			// A slot not listed in ItemSlots yields null.
			var index = Array.IndexOf(ItemSlots, slot);
			return index < 0 ? null : equippedItems[index];
		}

		public void SetEquippedItem(PlayerItemSlot slot, Item item)
		{
			var index = Array.IndexOf(ItemSlots, slot);
			if (index < 0)
				return;
			// The state is marked dirty so that stateTag entries follow the new equipment.
			equippedItems[index] = item;
			equippedItemsDirty = true;
			RefreshState();

			// Achievement checker
			if (item != null)
				AchievementManager.ReportAchievement("equipped_1");
			// Progress values are the filled slots, and the top-class items, divided by the slot
			// count, reported as 1 when every slot qualifies. With 4 slots, 3 items and 1
			// top-class item, equipped_2 gets 0.75 and equipped_3 gets 0.25. These reports run on
			// unequipping too, whenever items remain.
			int topItems = 0;
			int totalItems = 0;
			for(int i=0; i<equippedItems.Length; i++) 
			{
				if(equippedItems[i] == null) continue;
				totalItems++;
				if(equippedItems[i].isTopClass) topItems++;
			}
			if(totalItems > 0)
				AchievementManager.ReportAchievement ("equipped_2", totalItems < equippedItems.Length ? totalItems / (float) equippedItems.Length : 1f);
			if(topItems > 0) 
			{
				AchievementManager.ReportAchievement ("equipped_3", topItems < equippedItems.Length ? topItems / (float) equippedItems.Length : 1f);
			}
		}

		#endregion

		#region AVAILABLE ARMY

		public PlayerArmy GetEquippedArmy(int slot)
		{
			// An out-of-range slot yields null; SetEquippedArmy ignores it in the same way.
			if (slot < 0 || slot >= SlotCount)
				return null;
			return slots[slot];
		}

		public void SetEquippedArmy(int slot, PlayerArmy army)
		{
			if (slot < 0 || slot >= SlotCount)
				return;

			// Equipping an army that already sits in another slot moves it there. For example,
			// with the army in slot 2, setting it into slot 0 clears slot 2, fills slot 0 and
			// raises one event. Passing null empties the slot, and a call that changes nothing
			// raises no event.
			bool activeSlotsChanged = false;
			if (army != null)
			{
				// Check if the new army's already equipped
				for (int i = 0; i < SlotCount; ++i)
				{
					if (i == slot || slots[i] != army)
						continue;
					// Remove the army from its previous slot
					slots[i] = null;
					activeSlotsChanged = true;
				}
			}

			if (slots[slot] != army)
			{
				slots[slot] = army;
				activeSlotsChanged = true;
			}

			if (activeSlotsChanged)
			{
				slotsDirty = true;
				if (EquippedArmyChanged != null)
					EquippedArmyChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Compares object references, so a different PlayerArmy holding the same creature does not
		/// count as equipped.
		/// </summary>
		public bool IsArmyEquipped(PlayerArmy army)
		{
			if (army == null)
				return false;

			for (int i = 0; i < slots.Length; ++i)
			{
				if (slots[i] == army)
					return true;
			}
			return false;
		}

		public int GetAttributeItemBonus(PlayerAttribute playerAttribute)
		{
			// Sums the bonuses for this attribute over all equipped items; an item that lists the
			// attribute twice adds both values.
			var v = 0;
			for (int i = 0; i < ItemSlots.Length; ++i)
			{
				var item = GetEquippedItem(ItemSlots[i]);
				if (item == null || item.attributeBonuses == null || item.attributeBonuses.Length == 0)
					continue;
				foreach (var ab in item.attributeBonuses)
					if (ab.attribute == playerAttribute)
						v += ab.value;
			}
			return v;
		}

		#endregion

		#region XP AND GOLD

		public void AddXP(int amount)
		{
			// Amounts of zero or less are ignored. No level change happens here; leveling goes
			// through ShouldLevelUp and BeginLevelUp.
			if (amount <= 0)
				return;
			XP += amount;
			if (XPChanged != null)
				XPChanged(this, EventArgs.Empty);
		}

		public void SetGold(int amount)
		{
			// Negative amounts are ignored, and setting the current value raises no event.
			if (amount < 0)
				return;
			if (Gold != amount)
			{
				Gold = amount;
				if (GoldChanged != null)
					GoldChanged(this, EventArgs.Empty);
			}
		}

		public void AddGold(int amount)
		{
			if (amount <= 0)
				return;
			Gold += amount;
			if (GoldChanged != null)
				GoldChanged(this, EventArgs.Empty);
		}

		public bool SpendGold(int amount)
		{
			// An amount of zero or less succeeds without changing gold or raising an event. An
			// unaffordable amount returns false and leaves gold as it was.
			if (amount <= 0)
				return true;
			if (Gold < amount)
				return false;
			Gold -= amount;
			if (GoldChanged != null)
				GoldChanged(this, EventArgs.Empty);
			return true;
		}

		#endregion

		#region SPELLS AND LEVELS

		public bool AddSpell(Spell spell)
		{
			// Spells are matched by className. A spell already known is still reported to
			// AchievementHelper and returns true. A new spell takes the first null entry, and a
			// full array returns false without a report. Entries whose Spell is missing are
			// skipped by the duplicate check but still occupy their position.
			if (!spell)
				return false;
			// Check if spell was already added
			for (int i = 0; i < Spells.Length; ++i)
			{
				if (Spells[i] == null || !Spells[i].Spell)
					continue;
				if (Spells[i].Spell.className == spell.className)
				{
					AchievementHelper.LearnSpell(spell);
					return true;
				}
			}
			// Add new spell
			for (int i = 0; i < Spells.Length; ++i)
			{
				if (Spells[i] != null)
					continue;
				Spells[i] = new PlayerSpell { Spell = spell };
				AchievementHelper.LearnSpell(spell);
				return true;
			}
			return false;
		}

		public int ShouldLevelUp()
		{
			// Scans from the current Level for the first table entry whose XP threshold the player
			// has not reached; that index is the target level. With thresholds [0, 100, 250, 500],
			// Level 1 and XP 300, the first such entry is index 3, so this returns 2. If every
			// threshold is reached, the target is the last index. A Level at or beyond the last
			// index returns 0.
			int targetLevel = LevelTable.Length - 1;
			for (int i = Level; i < LevelTable.Length; ++i)
			{
				if (XP < LevelTable[i].XP)
				{
					targetLevel = i;
					break;
				}
			}
			if (targetLevel <= Level)
				return 0;
			return targetLevel - Level;
		}

		protected bool BeginLevelUp()
		{
			// Fails at the last table index. Otherwise it raises Level by one without events;
			// EndLevelUp then raises XPChanged followed by LevelChanged, which lets a subclass
			// apply several steps and notify once.
			if (Level >= LevelTable.Length - 1)
				return false;
			++Level;
			return true;
		}

		protected void EndLevelUp()
		{
			if (XPChanged != null)
				XPChanged(this, EventArgs.Empty);
			if (LevelChanged != null)
				LevelChanged(this, EventArgs.Empty);
		}

		#endregion

		public virtual void NewGame()
		{
			// Level starts at 1, an index into LevelTable. AttributeBonuses and the equipped-item
			// array must exist, so Configure has to run first. Setting NotifyHero to false raises
			// its event if it was true.
			Gold = 0;
			XP = 0;
			Level = 1;
			// Initialize creatures
			for (int i = 0; i < SlotCount; ++i)
				slots[i] = null;
			slotsDirty = true;
			// Spells
			for (int i = 0; i < Spells.Length; ++i)
				Spells[i] = null;
			AttributeBonuses.Clear();
			AvailableArmy.Clear();
			GhostMode = false;
			// Items
			Items.Clear();
			for (int i = 0; i < equippedItems.Length; ++i)
				equippedItems[i] = null;
			equippedItemsDirty = true;
			// Other
			DateSaved = DateTime.MinValue;
			NotifyHero = false;
		}

		public JValue ToElementary()
		{
			return DoToElementary();
		}

		public void FromElementary(JValue data)
		{
			// Subclasses extend loading by overriding DoFromElementary.
			DoFromElementary(data.Object());
			if (data == null)
				NewGame();
		}

		protected virtual JObject DoToElementary()
		{
			// Saving also stamps DateSaved with the current time.
			DateSaved = DateTime.Now;

			// Available creatures
			JArray availableCreaturesArray = new JArray(AvailableArmy.Count);
			// The army is saved as a list of owned creatures plus a slot-to-list-index array, with
			// -1 marking an empty slot. For example, with owned creatures A, B and C and slots [C,
			// empty, A], selectedArmy is [2, -1, 0]. Entries without a creature are skipped, and
			// indices count only the entries actually written.
			JArray selectedCreaturesArray = new JArray(SlotCount);
			for (int i = 0; i < SlotCount; ++i)
				selectedCreaturesArray.Add(-1);
			foreach (var a in AvailableArmy)
			{
				if (a == null || a.Creature == null)
					continue;
				availableCreaturesArray.Add(new JObject
				{
					{ "creature", a.Creature.className },
					{ "count", a.Count }
				});
				// Reference lookup; only the first slot holding this army is recorded.
				var index = Array.IndexOf(slots, a);
				if (index >= 0)
					selectedCreaturesArray[index] = availableCreaturesArray.Count - 1;
			}

			// Spells keep their positions, with null for empty entries. The date is written in UTC
			// at minute precision.
			JObject result = new JObject
			{
				{ "playTime", playSeconds },
				{ "notifyHero", NotifyHero },
				{ "gold", Gold },
				{ "xp", XP },
				{ "level", Level },
				{ "availableArmy", availableCreaturesArray },
				{ "selectedArmy", selectedCreaturesArray },
				{
					"spells", new JArray(Spells.Length)
						.AddArray(Spells, x =>
							x == null || !x.Spell ? null : JString.String(x.Spell.className))
				},
				{ "attributeBonuses", AttributeBonuses.ToElementary() },
				{ "dateSaved", DateSaved.ToUniversalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) }
			};
			if (GhostMode)
				result["ghostMode"] = true;

			// Items
			var itemsArray = new JArray(Items.Count);
			foreach (var item in Items)
			{
				if (item == null || !item.Item)
					continue;
				var itemData = new JObject
				{
					{ "name", item.Item.className }
				};
				if (item.IsNew)
					itemData["isNew"] = true;
				itemsArray.Add(itemData);
			}
			result["items"] = itemsArray;
			// Equipped items
			var equippedItemsObject = new JObject();
			// Keyed by the lowercased slot name, with the equipped item's className as the value;
			// empty slots are left out.
			for (int i = 0; i < equippedItems.Length; ++i)
			{
				if (equippedItems[i] == null)
					continue;
				equippedItemsObject[ItemSlots[i].ToString().ToLowerInvariant()] = equippedItems[i].className;
			}
			result["equippedItems"] = equippedItemsObject;

			return result;
		}

		protected virtual void DoFromElementary(JObject data)
		{
			// Leftover fractional play time is discarded. Level is taken as stored and is not
			// checked against LevelTable.
			playDelta = 0f;
			playSeconds = data.Int("playTime");
			NotifyHero = data.Bool("notifyHero");
			Gold = data.Int("gold");
			XP = data.Int("xp");
			Level = data.Int("level");
			GhostMode = data.Bool("ghostMode");
			string savedDate = data.String("dateSaved");
			DateTime temp;
			// The stored UTC text is parsed and converted back to local time; missing or
			// unparseable text gives DateTime.MinValue.
			if (!string.IsNullOrEmpty(savedDate) &&
				DateTime.TryParseExact(savedDate, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out temp))
				DateSaved = temp.ToLocalTime();
			else
				DateSaved = DateTime.MinValue;

			// Available creatures
			AvailableArmy.Clear();
			for (int i = 0; i < SlotCount; ++i)
				slots[i] = null;
			slotsDirty = true;

			var slotsArray = data.Array("slots");
			var availableArmyArray = data.Array("availableArmy");
			var selectedArmyArray = data.Array("selectedArmy");

			// The newer format stores an availableArmy list plus a selectedArmy index array; the
			// older format stores a slots array with one creature object per slot.
			if (availableArmyArray != null || selectedArmyArray != null)
			{
				// i stays the index in the saved list, which is what selectedArmy stores, even
				// when an unknown creature is skipped.
				for (int i = 0; i < availableArmyArray.Count(); ++i)
				{
					var ac = availableArmyArray[i];
					if (ac == null)
						continue;
					var creature = CreatureMetadata.Find(ac.String("creature"));
					if (creature == null)
						continue;
					var army = new PlayerArmy
					{
						Creature = creature,
						Count = ac.Int("count")
					};
					AvailableArmy.Add(army);
					// Armies with a count of zero or less stay owned but are never equipped. The
					// slot search runs from the highest slot downward and stops at the first slot
					// whose stored index equals i.
					if (army.Count > 0)
					{
						// Look for the creature in the selected slots
						for (int j = Mathf.Min(SlotCount, selectedArmyArray.Count()) - 1; j >= 0; --j)
						{
							if (selectedArmyArray.Int(j) != i)
								continue;
							slots[j] = army;
							break;
						}
					}
				}
			}
				// Load saves from older versions
			else if (slotsArray != null)
			{
				for (int i = 0; i < SlotCount; ++i)
				{
					var s = i >= slotsArray.Count ? null : slotsArray[i];
					if (s == null)
						slots[i] = null;
					else
					{
						AvailableArmy.Add(new PlayerArmy()
						{
							Creature = CreatureMetadata.Find(s.String("creature")),
							Count = s.Int("count")
						});
						slots[i] = AvailableArmy[AvailableArmy.Count - 1];
					}
				}
			}

			// Spells
			for (int i = 0; i < Spells.Length; ++i)
				Spells[i] = null;
			var spellsArray = data.Array("spells");
			if (spellsArray != null)
			{
				for (int i = 0; i < Spells.Length; ++i)
				{
					// Spells keep their saved positions. A name that Spell.Find cannot resolve
					// still produces a PlayerSpell, with whatever Find returned.
					var s = i >= spellsArray.Count ? null : spellsArray[i];
					if (s == null)
						continue;
					Spells[i] = new PlayerSpell
					{
						Spell = Spell.Find(s.String()),
					};
				}
			}

			AttributeBonuses.FromElementary(data.Object("attributeBonuses"));

			// Items
			Items.Clear();
			// Entries with no name, or with an item that cannot be found, are dropped.
			var itemsArray = data.Array("items");
			if (itemsArray != null)
			{
				foreach (var itemData in itemsArray)
				{
					if (itemData == null)
						continue;
					var name = itemData.String("name");
					if (string.IsNullOrEmpty(name))
						continue;
					var item = Item.Find(name);
					if (item == null)
						continue;
					Items.Add(new PlayerItem
					{
						Item = item,
						IsNew = itemData.Bool("isNew")
					});
				}
			}
			// Equipped items
			var equippedItemsObject = data.Object("equippedItems");
			// Items are loaded first because equipping looks names up in Items. A slot stays empty
			// unless an owned item has that className and that item's slot matches this slot.
			for (int i = 0; i < equippedItems.Length; ++i)
			{
				var itemName = equippedItemsObject.String(ItemSlots[i].ToString().ToLowerInvariant());
				if (string.IsNullOrEmpty(itemName))
				{
					equippedItems[i] = null;
					continue;
				}
				Item foundItem = null;
				foreach (var item in Items)
				{
					if (item.Item.className != itemName)
						continue;
					foundItem = item.Item;
					break;
				}
				if (foundItem == null || foundItem.slot != ItemSlots[i])
				{
					equippedItems[i] = null;
					continue;
				}
				equippedItems[i] = foundItem;
			}
			equippedItemsDirty = true;

			// The state is marked dirty so that it is rebuilt from the loaded equipment.
			RefreshState();
		}

		public bool AddCreatures(CreatureMetadata creature, int count)
		{
			// If the creature is already owned, only its count grows. When that army is equipped,
			// army power is marked dirty and EquippedArmyChanged is raised, and the method returns
			// true.
			foreach (var item in AvailableArmy)
			{
				if (item == null)
					continue;
				if (item.Creature == null)
					continue;
				if (item.Creature.className == creature.className)
				{
					item.Count += count;
					if (Array.IndexOf(slots, item) >= 0)
					{
						slotsDirty = true;
						if (EquippedArmyChanged != null)
							EquippedArmyChanged(this, EventArgs.Empty);
					}
					return true;
				}
			}
			var added = new PlayerArmy
			{
				Creature = creature,
				Count = count
			};
			// A new army is always kept as owned, even when it cannot be equipped. It is equipped
			// only if min(count, maxCreatures) is positive, a slot is free, and the equipped
			// creature levels plus the new creature's level stay within MaxStars. For example,
			// with MaxStars 10 and equipped levels 3 and 4, a level-4 creature gives 11, so the
			// method returns false.
			AvailableArmy.Add(added);
			if (Mathf.Min(added.Count, creature.maxCreatures) <= 0)
				return false;
			// Find a free spot, but check if we have enough stars
			int totalStars = 0;
			for (int i = 0; i < SlotCount; ++i)
			{
				var slot = GetEquippedArmy(i);
				if (slot != null && slot.Creature != null)
					totalStars += slot.Creature.level;
			}
			if (totalStars + creature.level > MaxStars)
				return false;
			for (int i = 0; i < SlotCount; ++i)
			{
				if (slots[i] != null)
					continue;
				SetEquippedArmy(i, added);
				return true;
			}
			return false;
		}

		/// <summary>
		/// This function is used to return the position of a slot when there are an odd number of slots
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public int GetSlotIndexAtPosition(int i)
		{
			// Maps a display position to a slot index, with the centre first and then sides
			// alternating outward. With 5 slots, positions 0 to 4 give 3, 1, 0, 2, 4. An even slot
			// count logs an error and returns the position unchanged.
			if (SlotCount % 2 == 0)
			{
				Debug.LogError("Slot count should be even");
				return i;
			}
			var rightSlots = SlotCount / 2;
			if (i == rightSlots)
				return 0;
			var distanceToCenter = Mathf.Abs(i - rightSlots);
			int slotIndex = distanceToCenter * 2 - 1;
			if (i > rightSlots) //If its a left slot
				slotIndex++;
			return slotIndex;
		}

		protected void Configure(
			PlayerAttribute[] attrs,
			LevelInfo[] levels,
			DifficultyInfo[] difficulties,
			PlayerItemSlot[] itemSlots,
			DungeonInfo[] dungeons)
		{
			LevelTable = levels;
			Attributes = attrs;
			// Attributes is assigned before AttributeBonuses is created, because PlayerAttributes
			// sizes its array from player.Attributes.
			AttributeBonuses = new PlayerAttributes(this);

			DifficultyTable = difficulties;
			ItemSlots = itemSlots;
			DungeonTable = dungeons;

			// Sized to match itemSlots; calling Configure again discards any equipped items.
			equippedItems = new Item[itemSlots.Length];
		}
	}

	/// <summary>
	/// Mutable pair of a creature type and a count; slots and AvailableArmy refer to the same
	/// objects, so a count change shows in both.
	/// </summary>
	public class PlayerArmy
	{
		public CreatureMetadata Creature;
		public int Count;
	}

	public class PlayerSpell
	{
		public Spell Spell;
	}

	public class PlayerItem
	{
		public Item Item;
		/// <summary>
		/// Saved only when true.
		/// </summary>
		public bool IsNew;
	}
}
