// The engine's part of the battle scenes and their prefabs (see Scenes.cs): the mission scenes
// b2_mission1..6 (a BattleSceneBuilder with the battle scene prefab, a Field, the two armies and the
// placeables, the world camera with its BattleFieldCameraConfiguration; missions 1-4 also hold their
// battle tutorial, mission 5 a chest, a trap and a healing potion, mission 6 the region's boss), the creatures of
// Resources/Creatures, the hero spells of Book 2/Spells, the spells popup and the coins indicator.
using System;
using Braveland.Book2;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Gives Engine a builder delegate for each mission scene and Scenes a builder for each battle
	/// prefab. Every member is static, and the mission builders share the private helpers below.
	/// Register passes build methods as delegates and calls none of them itself.
	/// </summary>
	public static class BattleScenes
	{
		/// <summary>The layer of the battle's buttons and popups, seen by the UI camera only.</summary>
		public const int UILayer = Scenes.UILayer;

		/// <summary>The field: 9 tiles a row, 5 rows, centred a little below the screen's centre.</summary>
		public const int Columns = 9;
		public const int Rows = 5;
		/// <summary>
		/// Passed to BuildField as the Field object's y, so the whole grid sits 30 units below the
		/// origin.
		/// </summary>
		public const float FieldY = -30f;

		/// <summary>
		/// Used twice, once to register the builder and once in BuildBattle's Resources.Load.
		/// Keeping it a single constant keeps the two paths equal.
		/// </summary>
		const string BattleScenePrefab = "Host/Battle/BattleScene";

		/// <summary>
		/// Registers the creature, spell and item prefabs first, then the battle scene prefab and
		/// the popups, then the six mission scenes. The mission lambdas find creatures through
		/// Resources.Load("Creatures/" + name) and CreatureMetadata.Find, and spells through
		/// Spell.Find. They use the same names given to the prefabs above, so a renamed table entry
		/// must also be renamed here.
		/// </summary>
		public static void Register()
		{
			RegisterCreatures();
			RegisterSpells();
			RegisterItems();
			Scenes.Prefab(BattleScenePrefab, BuildBattleSceneObject);
			Scenes.Prefab("Book 2/Prefabs/WizardSpellsPopup", BuildWizardSpellsPopup);
			// The coins indicator reuses the battle's indicator builder. Because label is true it
			// gets a Value number child, and it also gets a "coins" icon.
			Scenes.Prefab("Indicators/CoinsIndicator", () => BuildIndicator("CoinsIndicator", "coins", label: true));

			// Every mission starts from BuildBattle and then adds its own enemies, tutorial
			// component or placeables to the returned Battle.
			Engine.RegisterScene("b2_mission1", () => {
				var b = BuildBattle();
				// The goblin comes forward to the middle; the neophyte is taught to step up to it
				// and strike.
				var goblin = Enemy(b, "Goblin", 4, 6, 2);
				// The tutorial component goes on the same object as the BattleSceneBuilder, so it
				// is part of the same built scene.
				var t = b.builder.gameObject.AddComponent<BattleTutorial1>();
				t.className = "Tutorial2.Mission1";
				t.neophyteType = Meta("Neophyte");
				t.goblin = goblin;
				// Worked through Tile: (3, 2) gives index 3 + (2+1)/2 = 4 in row 2, and the
				// neophyte target (2, 2) gives index 3. The goblin itself stands at (6, 2), which
				// is index 7.
				t.goblinTarget = Tile(b.field, 3, 2);
				t.neophyteTarget = Tile(b.field, 2, 2);
			});
			Engine.RegisterScene("b2_mission2", () => {
				var b = BuildBattle();
				// Arguments are count, column and row. The wolf stack is 3 strong at (7, 2), which
				// is index 8 of row 2. The bandit is 3 strong at (8, 0), which is index 8 of row
				// 0, because row 0 adds no offset.
				var wolf = Enemy(b, "Wolf", 3, 7, 2);
				var bandit = Enemy(b, "Bandit", 3, 8, 0);
				var t = b.builder.gameObject.AddComponent<BattleTutorial2>();
				t.className = "Tutorial2.Mission2";
				t.archerType = Meta("ArcherIce");
				t.wolf = wolf;
				t.bandit = bandit;
				// (5, 2) resolves to index 6 and (4, 2) to index 5, both in row 2.
				t.wolfTarget = Tile(b.field, 5, 2);
				t.centerTile = Tile(b.field, 4, 2);
			});
			Engine.RegisterScene("b2_mission3", () => {
				var b = BuildBattle();
				var bandit = Enemy(b, "Bandit", 4, 7, 2);
				var t = b.builder.gameObject.AddComponent<BattleTutorial3>();
				t.className = "Tutorial2.Mission3";
				t.archerType = Meta("ArcherIce");
				// The tutorial gets the Creature component returned by Enemy, not its GameObject.
				t.enemy = bandit;
			});
			Engine.RegisterScene("b2_mission4", () => {
				var b = BuildBattle();
				var goblin = Enemy(b, "Goblin", 6, 7, 2);
				Enemy(b, "Wolf", 2, 8, 4);
				var t = b.builder.gameObject.AddComponent<BattleTutorial4>();
				t.className = "Tutorial2.Mission4";
				// The name matches the className given to the IceArrow prefab in RegisterSpells.
				// The tutorial's target is the 6-strong goblin stack.
				t.spell = Spell.Find("Wizard.IceArrow");
				t.target = goblin;
			});
			Engine.RegisterScene("b2_mission5", () => {
				var b = BuildBattle();
				Enemy(b, "Goblin", 6, 7, 2);
				Enemy(b, "Wolf", 4, 8, 4);
				// A chest two steps from the player's first stack.
				Chest(b, 1, 3, 50);
				// A trap on the way up from the player's first stack, a healing potion beside it.
				Trap(b, 0, 1, 4);
				// Worked positions: the chest at (1, 3) is index 1 + 2 = 3 of row 3, the trap at
				// (0, 1) is index 1 of row 1, and the potion at (0, 0) is index 0 of row 0. The
				// player's slot 0 is at index 1 of row 2.
				Potion(b, 0, 0, 10);
			});
			Engine.RegisterScene("b2_mission6", () => {
				var b = BuildBattle();
				// A single Yeti, the table's only row with boss set. It has 80 hit points and
				// level 3.
				Enemy(b, "Yeti", 1, 7, 2);
				Enemy(b, "Wolf", 4, 8, 0);
				Enemy(b, "Wolf", 4, 8, 4);
			});
		}

		#region Creatures and spells

		/// <summary>A creature's plain numbers.</summary>
		struct CreatureData
		{
			public string name;
			/// <summary>
			/// min and max become the physical damage range of the creature's default action, for
			/// example 8..12 for the Yeti. leadership, cost and level go to CreatureMetadata, not
			/// to CreatureAttributes.
			/// </summary>
			public int hp, initiative, speed, pdef, mdef, min, max, leadership, cost, level;
			public bool shooter, boss;
			/// <summary>
			/// Read only for shooters, as the range of both their Shoot and IceArrows actions.
			/// </summary>
			public int range;
			/// <summary>Wolves strike and are gone before the enemy can strike back.</summary>
			public bool noEnemyRetaliation;
		}

		/// <summary>
		/// Each row becomes the prefab "Creatures/" + name. The name is also the metadata className
		/// and, lowercased, the sprite bundle name, so names must be unique.
		/// </summary>
		static readonly CreatureData[] CreatureTable = {
			// The hero's followers (WorldMapScript: Neophyte, ArcherIce joins).
			new CreatureData { name = "Neophyte", hp = 12, initiative = 5, speed = 3, pdef = 0, mdef = 0, min = 2, max = 3, leadership = 20, cost = 20, level = 1 },
			new CreatureData { name = "ArcherIce", hp = 8, initiative = 6, speed = 2, pdef = 0, mdef = 10, min = 2, max = 3, leadership = 25, cost = 30, level = 1, shooter = true, range = 20 },
			// The tutorials' enemies.
			new CreatureData { name = "Goblin", hp = 6, initiative = 4, speed = 4, pdef = 0, mdef = 0, min = 1, max = 2, leadership = 10, cost = 10, level = 1 },
			new CreatureData { name = "Wolf", hp = 10, initiative = 7, speed = 4, pdef = 0, mdef = 0, min = 2, max = 3, leadership = 15, cost = 15, level = 1, noEnemyRetaliation = true },
			new CreatureData { name = "Bandit", hp = 10, initiative = 5, speed = 3, pdef = 5, mdef = 0, min = 2, max = 3, leadership = 15, cost = 15, level = 1 },
			// The first region's boss (WorldMapScript.ChatH1Boss).
			new CreatureData { name = "Yeti", hp = 80, initiative = 4, speed = 2, pdef = 10, mdef = 10, min = 8, max = 12, leadership = 100, cost = 100, level = 3, boss = true },
		};

		static void RegisterCreatures()
		{
			foreach (var data in CreatureTable) {
				// The struct is copied into a variable local to each pass, so each lambda captures
				// its own row and each prefab builds its own creature.
				var d = data;
				Scenes.Prefab("Creatures/" + d.name, () => BuildCreature(d));
			}
		}

		/// <summary>
		/// Builds a creature object with a sprite, opacity controller, metadata and a Creature
		/// component. It then adds child action objects: Strike for melee rows, or Shoot plus
		/// IceArrows for shooters.
		/// </summary>
		static GameObject BuildCreature(CreatureData d)
		{
			var go = new GameObject(d.name);
			// The bundle name is the lowercased creature name, for example "ArcherIce" gives
			// "archerice". The same bundle object also serves as the metadata's icon bundle.
			var bundle = new PPSpriteBundle { name = d.name.ToLowerInvariant(), defaultSize = new Vector2(80f, 100f) };
			bundle.Add("idle", 1, 10f, true);
			bundle.Add("move", 4, 10f, true);
			var sprite = go.AddComponent<PPSprite>();
			sprite.spriteBundle = bundle;
			sprite.startSprite = "idle";
			var opacity = go.AddComponent<PPOpacityController>();
			var meta = go.AddComponent<CreatureMetadata>();
			meta.className = d.name;
			meta.iconSpriteBundle = bundle;
			meta.iconSprite = "icon";
			meta.leadership = d.leadership;
			meta.cost = d.cost;
			meta.level = d.level;
			meta.isBoss = d.boss;
			var creature = go.AddComponent<Creature>();
			creature.isShooter = d.shooter;
			creature.sprite = sprite;
			creature.opacityController = opacity;
			creature.idleAnimation = "idle";
			creature.moveAnimation = "move";
			creature.damagedAnimation = "damaged";
			creature.deathAnimation = "death";
			creature.visualHeight = 100f;
			// visualHeight and moveSpeed are the same for every creature and do not come from the
			// table.
			creature.moveSpeed = 600f;
			creature.attributes = new CreatureAttributes {
				maxHitPoints = d.hp, initiative = d.initiative, speed = d.speed,
				physicalDefense = d.pdef, magicalDefense = d.mdef,
			};
			// One ActionDamage is built per creature and given to the default action. For shooters
			// it is also given to the IceArrows action.
			var damage = new ActionDamage { type = ActionDamageType.Physical, minValue = d.min, maxValue = d.max };
			// The branch keys on the shooter flag alone, so any shooter row, not only ArcherIce,
			// gets the IceArrows special action.
			if (d.shooter) {
				var ranged = Scenes.Make("Shoot", go.transform).AddComponent<ActionRanged>();
				ranged.className = "Shoot";
				ranged.targetType = ActionTargetType.Enemy;
				ranged.range = d.range;
				// rangeAccurate 5 and proximityDamageFactor 0.5 are fixed for every shooter and do
				// not come from the table.
				ranged.rangeAccurate = 5;
				ranged.proximityDamageFactor = 0.5f;
				ranged.damage = damage;
				creature.defaultAction = ranged;
				// The ice archers' frozen arrows, locked until the map's flag is set.
				var special = Scenes.Make("IceArrows", go.transform).AddComponent<ActionRanged>();
				special.className = "IceArrows";
				special.iconSprite = "ice_arrows";
				special.targetType = ActionTargetType.Enemy;
				special.range = d.range;
				// IceArrows has 2 charges, while the plain Shoot action sets none.
				special.charges = 2;
				special.damage = damage;
				var freeze = special.gameObject.AddComponent<FreezeEffect>();
				freeze.className = "Freeze";
				special.effects = new[] { new ActionEffect { effect = freeze } };
				creature.specialActions = new CreatureAction[] { special };
				// The unlock component sits on the special action's own object, points back at
				// that action and names the flag it waits for.
				var unlock = special.gameObject.AddComponent<UnlockCreatureSpecialAction>();
				unlock.action = special;
				unlock.conditionFlag = "ArcherIceSpecialEnabled";
			} else {
				var melee = Scenes.Make("Strike", go.transform).AddComponent<ActionMelee>();
				melee.className = "Strike";
				melee.damage = damage;
				creature.defaultAction = melee;
				// Melee creatures get an empty array rather than null, so code that walks
				// specialActions finds no entries instead of a null.
				creature.specialActions = new CreatureAction[0];
			}
			// In the table only the Wolf sets this flag, so only the Wolf prefab gets the
			// NoEnemyRetaliation child.
			if (d.noEnemyRetaliation) {
				Scenes.Make("NoEnemyRetaliation", go.transform).AddComponent<NoEnemyRetaliationFeature>();
			}
			return go;
		}

		/// <summary>The items the story hands out first: the hero's starting staff.</summary>
		static void RegisterItems()
		{
			Scenes.Prefab("Book 2/Items/WeaponWStaffSimple", () => {
				var go = new GameObject("WeaponWStaffSimple");
				var item = go.AddComponent<Item>();
				item.iconBundle = new PPSpriteBundle { name = "items" };
				item.iconSprite = "weapon_staff_simple";
				item.slot = Braveland.GameData.PlayerItemSlot.Weapon;
				// The staff costs 100 and gives a single bonus of +1 Attack in the weapon slot.
				item.cost = 100;
				item.attributeBonuses = new[] { new ItemAttributeBonus { attribute = Braveland.GameData.PlayerAttribute.Attack, value = 1 } };
				return go;
			});
		}

		static void RegisterSpells()
		{
			// The path's last segment matches the spell's className, which is the name Spell.Find
			// looks up in mission 4.
			Scenes.Prefab("Book 2/Spells/Wizard.IceArrow", () => {
				var go = new GameObject("Wizard.IceArrow");
				var spell = go.AddComponent<IceArrowSpell>();
				spell.className = "Wizard.IceArrow";
				spell.iconSprite = "ice_arrow";
				spell.targetType = ActionTargetType.Enemy;
				spell.minDamageFactor = 0.05f;
				spell.maxDamageFactor = 0.1f;
				spell.wisdomBonus = 0.1f;
				// rageCost is set by its name as a string, so renaming that field is not caught by
				// the compiler. IceArrow costs 3 and FireRain costs 6.
				Scenes.SetField(spell, "rageCost", 3);
				return go;
			});
			// Fire falls on two enemies at random (no target to choose).
			Scenes.Prefab("Book 2/Spells/Wizard.FireRain", () => {
				var go = new GameObject("Wizard.FireRain");
				var spell = go.AddComponent<Braveland.Book2.FireRainSpell>();
				spell.className = "Wizard.FireRain";
				spell.iconSprite = "fire_rain";
				spell.targetType = ActionTargetType.Enemy;
				spell.targetSide = ActionTargetSide.Enemy;
				// FireRain takes up to 2 targets on the enemy side. Its damage factors and wisdom
				// bonus equal IceArrow's.
				spell.maxTargets = 2;
				spell.minDamageFactor = 0.05f;
				spell.maxDamageFactor = 0.1f;
				spell.wisdomBonus = 0.1f;
				Scenes.SetField(spell, "rageCost", 6);
				return go;
			});
		}

		/// <summary>
		/// Tutorials use this to get the metadata of the player's creature types by class name, for
		/// example "Neophyte" or "ArcherIce".
		/// </summary>
		static CreatureMetadata Meta(string name)
		{
			return CreatureMetadata.Find(name);
		}

		#endregion

		#region The battle scene

		/// <summary>What a mission scene is made of.</summary>
		class Battle
		{
			public BattleSceneBuilder builder;
			public Field field;
			public GameObject rightArmy;
			/// <summary>
			/// Parent for chests, traps and potions. The builder gets the same transform as its
			/// placeables.
			/// </summary>
			public Transform placeables;
		}

		/// <summary>
		/// Builds the two cameras, the field, the left army's five slots and the empty right army
		/// and placeables roots. It then hands all of these to a new BattleSceneBuilder and returns
		/// them together, so mission lambdas can add enemies and placeables.
		/// </summary>
		static Battle BuildBattle()
		{
			// The mask 1 << 0 sets only bit 0, so the world camera draws layer 0 and not the UI
			// layer.
			var world = Scenes.MakeCamera("WorldCamera", cullingMask: 1 << 0);
			// The field's camera: at most as wide as the screen (a 1024 wide screen keeps its size).
			var view = world.gameObject.AddComponent<BattleFieldCameraConfiguration>();
			view.maxWidth = 1024f;
			view.moveSpeed = 200f;
			view.zoomSpeed = 200f;
			// The UI camera's mask is only the UI layer, so battle buttons and popups appear only
			// through this camera.
			Scenes.MakeCamera("UICamera", cullingMask: 1 << UILayer, depth: 1f);
			var b = new Battle();
			b.field = BuildField();
			var left = Scenes.Make("LeftArmy");
			// The player's army takes the places of the left column, from the middle row out.
			int[] rows = { 2, 1, 3, 0, 4 };
			// Slots fill rows outward from the middle. Slot 0 is in row 2 (index 0 + 3/2 = 1),
			// slot 1 in row 1 (index 1), slot 3 in row 0 (index 0), and slot 4 in row 4 (index 2).
			for (int slot = 0; slot < rows.Length; ++slot) {
				var place = Scenes.Make("Slot" + slot, left.transform);
				place.transform.position = TilePosition(b.field, 0, rows[slot]);
				place.AddComponent<PlayerStackBuilder>().slot = slot;
			}
			b.rightArmy = Scenes.Make("RightArmy");
			b.placeables = Scenes.Make("Placeables").transform;
			var go = Scenes.Make("Battle");
			// The builder runs at Awake, so its references are set while the scene is being built.
			b.builder = go.AddComponent<BattleSceneBuilder>();
			// Loads the prefab registered in Register under the same constant path.
			b.builder.battleSceneObject = (GameObject)Resources.Load(BattleScenePrefab);
			b.builder.field = b.field;
			b.builder.leftArmy = left;
			b.builder.rightArmy = b.rightArmy;
			b.builder.placeables = b.placeables;
			return b;
		}

		/// <summary>
		/// Creates the Field object at FieldY with one inactive tile prototype and sets the grid to
		/// 9 by 5, with tiles 100 wide and rows 75 high.
		/// </summary>
		static Field BuildField()
		{
			var go = Scenes.Make("Field", null, 0f, FieldY);
			var prototype = Scenes.Sprite("TilePrototype", go.transform, "tile").gameObject;
			// The prototype is switched off before it gets its FieldTile, so the template itself
			// stays hidden and inactive in the scene.
			prototype.SetActive(false);
			prototype.AddComponent<FieldTile>().borderSprite = Scenes.Sprite("Border", prototype.transform, "tile_border");
			var field = go.AddComponent<Field>();
			field.tilePrototype = prototype;
			field.columns = Columns;
			field.rows = Rows;
			field.tileWidth = 100f;
			field.rowHeight = 75f;
			return field;
		}

		/// <summary>Tile at column c of row y (columns counted from the left edge of the row).</summary>
		static FieldTile Tile(Field field, int c, int y)
		{
			// Row offsets grow every second row: (y+1)/2 is 0, 1, 1, 2, 2 for rows 0 to 4. For
			// example, (3, 2) becomes index 4 in row 2.
			return field.GetTileAtIndex(c + (y + 1) / 2, y);
		}

		static Vector3 TilePosition(Field field, int c, int y)
		{
			// Uses the same index formula as Tile, so a tile and the position placed from the same
			// (c, y) always agree.
			return field.GetPositionAtIndex(c + (y + 1) / 2, y);
		}

		/// <summary>An enemy stack: the creature's prefab with a stack builder, standing on a tile.</summary>
		static Creature Enemy(Battle b, string name, int count, int c, int y)
		{
			// The creature prefab comes from the "Creatures/" path registered in
			// RegisterCreatures, so name must be one of the table's names.
			var go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Creatures/" + name));
			// The name is reset because Unity's Instantiate appends "(Clone)" to the copy's name.
			go.name = name;
			go.transform.parent = b.rightArmy.transform;
			go.transform.position = TilePosition(b.field, c, y);
			// The stack size goes on a builder added to the copy, not into the creature prefab, so
			// one prefab serves stacks of any size.
			go.AddComponent<CreatureStackBuilder>().count = count;
			return go.GetComponent<Creature>();
		}

		static Chest Chest(Battle b, int c, int y, int gold)
		{
			var sprite = Scenes.Sprite("Chest", b.placeables, "chest");
			sprite.transform.position = TilePosition(b.field, c, y);
			var chest = sprite.gameObject.AddComponent<Chest>();
			chest.sprite = sprite;
			chest.openedAnimation = "chest_opened";
			chest.visualHeight = 60f;
			// A single reward of gold only. Mission 5's chest holds 50.
			chest.rewards = new[] { new BattleReward { gold = gold } };
			return chest;
		}

		/// <summary>A trap that snaps shut on the stack that steps on it (it hurts at the "snap" frame).</summary>
		static Trap Trap(Battle b, int c, int y, int damage)
		{
			var sprite = Scenes.Sprite("Trap", b.placeables, "trap");
			sprite.transform.position = TilePosition(b.field, c, y);
			sprite.spriteBundle = new PPSpriteBundle { name = "trap" };
			sprite.spriteBundle.Add("trap_sprung", 4, 12f, false, new PPSpriteAnimationEventInfo { frame = 2, name = "snap" });
			var trap = sprite.gameObject.AddComponent<Trap>();
			// Min and max are both the given value, so the trap always deals exactly that much
			// physical damage, 4 in mission 5.
			trap.damage = new ActionDamage { type = ActionDamageType.Physical, minValue = damage, maxValue = damage };
			trap.animation = SpriteAnimation(sprite, "trap_sprung");
			// Must equal the event name passed to Add above, or the trap's animation carries no
			// "snap" event.
			trap.animationEvent = "snap";
			return trap;
		}

		/// <summary>A healing potion, taken by the stack that steps on it (it heals at the "drink" frame).</summary>
		static AnimatedActivatable Potion(Battle b, int c, int y, int healing)
		{
			var sprite = Scenes.Sprite("Potion", b.placeables, "potion");
			sprite.transform.position = TilePosition(b.field, c, y);
			sprite.spriteBundle = new PPSpriteBundle { name = "potion" };
			// The event is named "drink" here, and the same string is set as the potion's
			// animationEvent below.
			sprite.spriteBundle.Add("potion_taken", 6, 12f, false, new PPSpriteAnimationEventInfo { frame = 3, name = "drink" });
			var potion = sprite.gameObject.AddComponent<AnimatedActivatable>();
			potion.animation = SpriteAnimation(sprite, "potion_taken");
			potion.animationEvent = "drink";
			var heal = sprite.gameObject.AddComponent<HealingApplicator>();
			heal.healingMode = CreatureStackHealing.Max;
			// Mission 5's potion heals 10 in the Max mode.
			heal.value = healing;
			return potion;
		}

		/// <summary>
		/// Adds the animation component to the sprite's own object and ties it to that sprite and
		/// animation name.
		/// </summary>
		static SimpleSpriteAnimation SpriteAnimation(PPSprite sprite, string animation)
		{
			var a = sprite.gameObject.AddComponent<SimpleSpriteAnimation>();
			a.sprite = sprite;
			a.animationName = animation;
			return a;
		}

		/// <summary>
		/// The prefab that holds BattleScene: the defense spell, the indicator and animation
		/// prototypes, the popups, the tutorial messages and the bottom buttons.
		/// </summary>
		static GameObject BuildBattleSceneObject()
		{
			// Builds the defense spell first, then the indicator and animation prototypes, then
			// the UI with its popups, tutorial messages, bottom buttons and help hints, all under
			// one root with a BattleScene component.
			var root = new GameObject("BattleScene");
			var t = root.transform;
			var scene = root.AddComponent<BattleScene>();

			// Defense: a buff of the stack's own defenses for one turn.
			var defense = Scenes.Make("Defense", t).AddComponent<BuffSpell>();
			defense.className = "Defense";
			defense.targetType = ActionTargetType.Ally;
			// The StandardDefenseEffect lives on the Defense object itself and is the spell's only
			// effect. Its className is taken from StandardDefenseEffect.Id.
			var standard = defense.gameObject.AddComponent<StandardDefenseEffect>();
			standard.className = StandardDefenseEffect.Id;
			defense.effects = new CreatureStackEffectBuilder[] { standard };
			scene.defenseSpell = defense;

			// Prototypes that the battle copies and shows as they are: prefab assets of their own.
			scene.damageIndicatorPrototype = Asset("DamageIndicator", () => BuildIndicator("DamageIndicator", null));
			scene.criticalDamageIndicatorPrototype = Asset("CriticalDamageIndicator", () => BuildIndicator("CriticalDamageIndicator", null));
			scene.healingIndicatorPrototype = Asset("HealingIndicator", () => BuildIndicator("HealingIndicator", null, label: true));
			scene.missIndicatorPrototype = Asset("MissIndicator", () => BuildIndicator("MissIndicator", "miss"));
			scene.evasionIndicatorPrototype = Asset("EvasionIndicator", () => BuildIndicator("EvasionIndicator", "evasion"));
			scene.creatureStackIndicationPrototype = Asset("StackIndication", BuildStackIndication);
			// A 0.3 second delay, kept inactive. It is the same setup as the rage button's mana
			// animation.
			var wait = Scenes.Make("WaitAnimation", t).AddComponent<DelayAnimation>();
			wait.time = 0.3f;
			wait.gameObject.SetActive(false);
			scene.waitAnimation = wait;
			// The count and hit animations are stored as their components, fetched from the loaded
			// prefab objects.
			scene.creatureCountAnimationPrototype = Asset("CountAnimation", BuildCountAnimation).GetComponent<CreatureCountAnimation>();
			scene.creatureHitAnimationPrototype = Asset("HitAnimation", BuildHitAnimation).GetComponent<CreatureHitAnimation>();

			var ui = Scenes.Make("UI", t);
			// The UI root goes on the UI layer that only the UI camera draws.
			ui.layer = UILayer;
			scene.winPopup = BuildBattleEndPopup(ui.transform);
			scene.unitInfoPopupPrototype = BuildUnitInfoPopup<UnitInfoShortPopup>("UnitInfoPopup", ui.transform);
			scene.unitInfoFullPopupPrototype = BuildUnitInfoPopup<UnitInfoFullPopup>("UnitInfoFullPopup", ui.transform);
			scene.infoPopupPrototype = BuildInfoPopup(ui.transform);
			scene.tutorialMessagePrototype = Scenes.BuildTutorialMessage<BattleTutorialMessage>("TutorialMessage", ui.transform);
			scene.tutorialMessageArrowPrototype = Scenes.BuildTutorialMessage<BattleTutorialMessageArrow>("TutorialMessageArrow", ui.transform);
			scene.tutorialMessageWaitPrototype = Scenes.BuildTutorialMessage<BattleTutorialMessageCorner>("TutorialMessageWait", ui.transform);
			scene.tutorialMessageCenterPrototype = Scenes.BuildTutorialMessage<BattleTutorialMessageCorner>("TutorialMessageCenter", ui.transform);
			// Two of the four prototypes are BattleTutorialMessageCorner, but all four are
			// switched off here as BattleTutorialMessage.
			foreach (var message in new BattleTutorialMessage[] { scene.tutorialMessagePrototype, scene.tutorialMessageArrowPrototype, scene.tutorialMessageWaitPrototype, scene.tutorialMessageCenterPrototype }) {
				message.gameObject.SetActive(false);
			}

			// The bottom bar.
			const float y = -340f;
			scene.specialButton = BuildSpecialButton(ui.transform, -60f, y);
			scene.waitButton = Scenes.SpriteButton<PPSpriteButton>("WaitButton", ui.transform, 60f, y, "button_wait");
			scene.defenseButton = Scenes.SpriteButton<PPSpriteButton>("DefenseButton", ui.transform, 180f, y, "button_defense");
			scene.rageButton = BuildRageButton(ui.transform, -180f, y);
			scene.helpButton = Scenes.SpriteButton<HelpButton>("HelpButton", ui.transform, 300f, y, "button_help");
			scene.eyeButton = Scenes.SpriteButton<HelpButton>("EyeButton", ui.transform, 420f, y, "button_eye");
			scene.eyeButton.selectedSprite = "button_eye_on";
			scene.speedButton = Scenes.SpriteButton<HelpButton>("SpeedButton", ui.transform, -420f, y, "button_speed");
			scene.speedButton.selectedSprite = "button_speed_on";
			scene.exitButton = Scenes.SpriteButton<PPSpriteButton>("ExitButton", ui.transform, 440f, 330f, "button_exit");
			// The help mode's hint icons, in BattleScene.Help* order, above what they explain.
			string[] hints = { "HintSpecial", "HintWait", "HintDefense", "HintRage", "HintMana", "HintCourage" };
			// The three arrays are read by the same index and the loop runs to hints.Length, so
			// hintX and hintY need at least as many entries as hints. For example, HintMana (i =
			// 4) is at (-180, -240), above HintRage at (-180, -280).
			float[] hintX = { -60f, 60f, 180f, -180f, -180f, 0f };
			float[] hintY = { y + 60f, y + 60f, y + 60f, y + 60f, y + 100f, 330f };
			scene.helpIconButtons = new PPButtonBase[hints.Length];
			for (int i = 0; i < hints.Length; ++i) {
				scene.helpIconButtons[i] = Scenes.SpriteButton<PPSpriteButton>(hints[i], ui.transform, hintX[i], hintY[i], "hint_icon", 40f, 40f);
			}
			// Both preload lists are empty arrays rather than null.
			scene.preloadSpriteBundles = new PPSpriteBundle[0];
			scene.preloadSounds = new string[0];
			return root;
		}

		static ActionButton BuildSpecialButton(Transform parent, float x, float y)
		{
			var b = Scenes.SpriteButton<ActionButton>("SpecialButton", parent, x, y, "button_special");
			// The disabled look is set twice with the same sprite name: once as DisabledState and
			// once as disabledSprite.
			b.DisabledState = "button_special_disabled";
			var t = b.transform;
			b.frame = Scenes.Sprite("Frame", t, "frame");
			b.frameSelectedSprite = "frame_selected";
			b.frameLockedSprite = "frame_locked";
			b.disabledSprite = "button_special_disabled";
			// The icon is a child of the Content opacity controller, so fading the content also
			// fades the icon.
			b.innerContent = Scenes.Make("Content", t).AddComponent<PPOpacityController>();
			b.icon = Scenes.Sprite("Icon", b.innerContent.transform, null);
			b.panel = Scenes.Sprite("Panel", t, "panel");
			b.counterText = Scenes.Text("Counter", t);
			b.hourglass = Scenes.Sprite("Hourglass", t, "hourglass");
			b.hourglassTransform = b.hourglass.transform;
			var cooldown = Scenes.Make("Cooldown", t).AddComponent<PPCroppedSprite>();
			cooldown.startSprite = "cooldown";
			b.cooldown = cooldown;
			b.accent = Scenes.Make("Accent", t).AddComponent<ParticleReference>();
			return b;
		}

		static RageButton BuildRageButton(Transform parent, float x, float y)
		{
			var b = Scenes.SpriteButton<RageButton>("RageButton", parent, x, y, "button_spells");
			b.valueText = Scenes.Text("Mana", b.transform);
			b.frame = Scenes.Sprite("Frame", b.transform, "frame");
			b.frameSelectedSprite = "frame_selected";
			// A 0.3 second delay, kept inactive, stored as the rage button's
			// generateRageAnimation.
			var mana = Scenes.Make("ManaAnimation", b.transform).AddComponent<DelayAnimation>();
			mana.time = 0.3f;
			mana.gameObject.SetActive(false);
			b.generateRageAnimation = mana;
			return b;
		}

		/// <summary>
		/// sprite null gives no icon, which is how the damage, critical and healing indicators are
		/// built. label true adds a Value number child.
		/// </summary>
		static GameObject BuildIndicator(string name, string sprite, bool label = false)
		{
			var go = new GameObject(name);
			// Value is made before Text and Icon so that it is the first child.
			if (label) {
				// The healing indicator's first child is the number (BattleScene.ShowHealing).
				Scenes.Make("Value", go.transform).AddComponent<PPTextLabel>();
			}
			var indicator = go.AddComponent<FieldTileIndicator>();
			// Every indicator built here gets time 1 and speed 40.
			indicator.time = 1f;
			indicator.speed = 40f;
			indicator.value = Scenes.Text("Text", go.transform);
			indicator.opacityController = go.AddComponent<PPOpacityController>();
			if (sprite != null) {
				Scenes.Sprite("Icon", go.transform, sprite);
			}
			return go;
		}

		/// <summary>
		/// Offsets around the stack: count panel (35, -40), order text (-35, -40), health bar (0,
		/// -50), damage hint (0, 60), effect icon (-35, 40) and help icon (35, 40).
		/// </summary>
		static GameObject BuildStackIndication()
		{
			var go = new GameObject("StackIndication");
			var t = go.transform;
			var ind = go.AddComponent<CreatureStackIndication>();
			ind.panel = Scenes.Make("Panel", t, 35f, -40f).transform;
			ind.creatureCountOpacity = Scenes.Make("CountPanel", ind.panel).AddComponent<PPOpacityController>();
			ind.count = Scenes.Text("Count", ind.creatureCountOpacity.transform);
			ind.bossOpacity = Scenes.Make("Boss", ind.panel).AddComponent<PPOpacityController>();
			var bar = Scenes.Make("HealthBar", t, 0f, -50f).AddComponent<CreatureHealthBar>();
			bar.opacity = bar.gameObject.AddComponent<PPOpacityController>();
			bar.top = Scenes.Make("Top", bar.transform).AddComponent<PPCroppedSprite>();
			bar.bottom = Scenes.Make("Bottom", bar.transform).AddComponent<PPCroppedSprite>();
			ind.healthBar = bar;
			ind.order = Scenes.Text("Order", t, "", -35f, -40f);
			var damage = Scenes.Make("DamageHint", t, 0f, 60f).AddComponent<CreatureDamageIndicator>();
			damage.opacityController = damage.gameObject.AddComponent<PPOpacityController>();
			damage.value = Scenes.Text("Value", damage.transform);
			damage.icon = Scenes.Make("Icon", damage.transform).transform;
			damage.fade = Scenes.Sprite("Fade", damage.transform, "fade");
			ind.damageIndicator = damage;
			ind.effect = Scenes.Make("Effect", t, -35f, 40f).AddComponent<PPOpacityController>();
			ind.effectIcon = Scenes.Sprite("Icon", ind.effect.transform, null);
			ind.positiveEffectSprite = "effect_positive";
			ind.negativeEffectSprite = "effect_negative";
			ind.bothEffectSprite = "effect_both";
			// The help icon over the stack: held, it opens the creature's full card.
			var help = Scenes.Button<HelpButton>("HelpIcon", t, 35f, 40f, 30f, 30f);
			// The same sprite is both the button's visual and the indication's helpVisual, so the
			// opacity set below acts on both.
			help.visual = ind.helpVisual = Scenes.Sprite("Visual", help.transform, "help_icon");
			// Shown only in the help mode; hidden, it lets taps through to the field and is held
			// to open the card.
			ind.helpVisual.opacity = 0f;
			ind.helpButton = help;
			return go;
		}

		/// <summary>
		/// Top and bottom each get an opacity controller with a text and a count_back background
		/// beneath it.
		/// </summary>
		static GameObject BuildCountAnimation()
		{
			var go = new GameObject("CountAnimation");
			var a = go.AddComponent<CreatureCountAnimation>();
			a.countTopOpacity = Scenes.Make("Top", go.transform).AddComponent<PPOpacityController>();
			a.countTopText = Scenes.Text("Text", a.countTopOpacity.transform);
			a.countTopBackground = Scenes.Sprite("Back", a.countTopOpacity.transform, "count_back");
			a.countBottomOpacity = Scenes.Make("Bottom", go.transform).AddComponent<PPOpacityController>();
			a.countBottomText = Scenes.Text("Text", a.countBottomOpacity.transform);
			a.countBottomBackground = Scenes.Sprite("Back", a.countBottomOpacity.transform, "count_back");
			return go;
		}

		static GameObject BuildHitAnimation()
		{
			var go = new GameObject("HitAnimation");
			var a = go.AddComponent<CreatureHitAnimation>();
			// The three cropped sprites are children of the Scaler transform.
			a.scaler = Scenes.Make("Scaler", go.transform).transform;
			a.opacity = go.AddComponent<PPOpacityController>();
			a.top = Scenes.Make("Top", a.scaler).AddComponent<PPCroppedSprite>();
			a.middle = Scenes.Make("Middle", a.scaler).AddComponent<PPCroppedSprite>();
			a.bottom = Scenes.Make("Bottom", a.scaler).AddComponent<PPCroppedSprite>();
			return go;
		}

		/// <summary>
		/// Returns a Unity TextMesh on a new child made by Scenes.Make, used where a popup field
		/// takes a TextMesh rather than the type Scenes.Text returns.
		/// </summary>
		static TextMesh Mesh(string name, Transform parent, float x = 0f, float y = 0f)
		{
			return Scenes.Make(name, parent, x, y).AddComponent<TextMesh>();
		}

		/// <summary>
		/// Builds the end-of-battle popup with its texts, XP fill and slot places, plus one
		/// inactive slot prototype. The popup is switched off before it is returned.
		/// </summary>
		static BattleEndPopup BuildBattleEndPopup(Transform parent)
		{
			var go = Scenes.Make("BattleEndPopup", parent, 0f, 0f, 20f);
			var t = go.transform;
			var back = go.AddComponent<PPSprite>();
			back.startSprite = "battle_end";
			var p = go.AddComponent<BattleEndPopup>();
			// Set by field name as a string, the same way as the other popups' opacityController.
			Scenes.SetField(p, "opacityController", go.AddComponent<PPOpacityController>());
			p.bundleFor5 = new PPSpriteBundle { name = "battle_end_5" };
			p.bundleFor7 = new PPSpriteBundle { name = "battle_end_7" };
			p.okButton = Scenes.SpriteButton<PPSpriteButton>("OK", t, 0f, -200f, "button_ok");
			p.titleText = Mesh("Title", t, 0f, 200f);
			p.levelText = Scenes.Text("Level", t, "", -150f, -120f);
			p.newLevelText = Scenes.Text("NewLevel", t, "", -150f, -150f);
			p.xpText = Scenes.Text("XP", t, "", 150f, -120f);
			p.xpFill = Scenes.Make("XPFill", t, 0f, -135f).AddComponent<PPCroppedSprite>();
			p.xpFill.startSprite = "xp_fill";
			p.goldText = Mesh("Gold", t, 150f, -80f);
			// Two layouts per side, of 5 and 7 places, matching the bundleFor5 and bundleFor7
			// bundles set above.
			p.leftSlots5 = Places("Left5", t, -200f, 5);
			p.rightSlots5 = Places("Right5", t, 200f, 5);
			p.leftSlots7 = Places("Left7", t, -200f, 7);
			p.rightSlots7 = Places("Right7", t, 200f, 7);
			var slot = Scenes.Make("Slot", t);
			var s = slot.AddComponent<BattleEndPopupSlot>();
			s.opacityController = slot.AddComponent<PPOpacityController>();
			s.unit = Scenes.Sprite("Unit", slot.transform, null);
			s.shadingText = Mesh("Count", slot.transform);
			s.icon = Scenes.Sprite("Icon", slot.transform, null);
			// The slot is a prototype, kept inactive so that only the copies are seen.
			slot.SetActive(false);
			p.slotPrototype = s;
			p.recoveryOpacity = Scenes.Make("Recovery", t, -150f, -80f).AddComponent<PPOpacityController>();
			p.recoveryText = Scenes.Text("Text", p.recoveryOpacity.transform);
			p.rewardOpacity = Scenes.Make("Reward", t, 150f, -40f).AddComponent<PPOpacityController>();
			p.rewardText = Scenes.Text("Text", p.rewardOpacity.transform);
			go.SetActive(false);
			return p;
		}

		static Transform[] Places(string name, Transform parent, float x, int count)
		{
			var root = Scenes.Make(name, parent, x, 0f);
			var places = new Transform[count];
			for (int i = 0; i < count; ++i) {
				// Places step down by 40 from y = 120. With 5 places they sit at 120, 80, 40, 0
				// and -40. With 7 places they go on to -80 and -120.
				places[i] = Scenes.Make("Place" + i, root.transform, 0f, 120f - i * 40f).transform;
			}
			return places;
		}

		/// <summary>
		/// Builds both the short and the full popup, since T must be UnitInfoShortPopup or a type
		/// derived from it.
		/// </summary>
		static T BuildUnitInfoPopup<T>(string name, Transform parent) where T : UnitInfoShortPopup
		{
			var go = Scenes.Make(name, parent, 0f, 0f, 15f);
			var t = go.transform;
			go.AddComponent<PPSprite>().startSprite = "unit_info";
			var p = go.AddComponent<T>();
			Scenes.SetField(p, "opacityController", go.AddComponent<PPOpacityController>());
			p.okButton = Scenes.SpriteButton<PPSpriteButton>("OK", t, 0f, -200f, "button_ok");
			p.titleText = Mesh("Title", t, 0f, 200f);
			p.descriptionText = Scenes.Text("Description", t, "", 0f, 60f);
			p.specialText = Scenes.Text("Special", t, "", 0f, -60f);
			p.image = Scenes.Sprite("Image", t, null, -200f, 100f);
			// Only the full popup gets the seven stat lines, at x = 200 from y = 150 down to -30
			// in steps of 30. The short popup keeps only the shared fields.
			var full = p as UnitInfoFullPopup;
			if (full != null) {
				full.hitPointsText = Mesh("HitPoints", t, 200f, 150f);
				full.damageText = Mesh("Damage", t, 200f, 120f);
				full.speedText = Mesh("Speed", t, 200f, 90f);
				full.initiativeText = Mesh("Initiative", t, 200f, 60f);
				full.physicalDefenseText = Mesh("PhysicalDefense", t, 200f, 30f);
				full.magicalDefenseText = Mesh("MagicalDefense", t, 200f, 0f);
				full.leadershipText = Mesh("Leadership", t, 200f, -30f);
			}
			go.SetActive(false);
			return p;
		}

		static InfoPopup BuildInfoPopup(Transform parent)
		{
			var go = Scenes.Make("InfoPopup", parent, 0f, 0f, 15f);
			var t = go.transform;
			go.AddComponent<PPSprite>().startSprite = "info";
			var p = go.AddComponent<InfoPopup>();
			Scenes.SetField(p, "opacityController", go.AddComponent<PPOpacityController>());
			// Every InfoPopup reference is set by its field name as a string, so renaming these
			// fields is not caught by the compiler.
			Scenes.SetField(p, "_okButton", Scenes.SpriteButton<PPSpriteButton>("OK", t, 0f, -200f, "button_ok"));
			Scenes.SetField(p, "_title", Mesh("Title", t, 0f, 200f));
			Scenes.SetField(p, "_description", Scenes.Text("Description", t));
			Scenes.SetField(p, "_image", Scenes.Sprite("Image", t, null, -200f, 100f));
			go.SetActive(false);
			return p;
		}

		/// <summary>Book 2/Prefabs/WizardSpellsPopup: a slot for each spell the hero can have.</summary>
		static GameObject BuildWizardSpellsPopup()
		{
			// Builds the spells popup on the UI layer with a close button, a rage value mesh, ten
			// named slot places and two slot prototypes loaded as assets.
			var go = new GameObject("WizardSpellsPopup");
			go.layer = UILayer;
			var t = go.transform;
			go.AddComponent<PPSprite>().startSprite = "spells_popup";
			var p = go.AddComponent<WizardSpellsPopup>();
			Scenes.SetField(p, "opacityController", go.AddComponent<PPOpacityController>());
			Scenes.SetField(p, "_closeButton", Scenes.SpriteButton<PPSpriteButton>("Close", t, 300f, 200f, "button_close"));
			Scenes.SetField(p, "_rageValue", Mesh("Mana", t, 0f, 200f));
			// The slots, by the class name each one shows (Ice, Fire, Nature spells).
			var container = Scenes.Make("Spells", t);
			string[] slots = { "Wizard.IceArrow", "Wizard.IceShield", "Wizard.IceTrap", "Wizard.FireRain", "Wizard.FireInfernal", "Wizard.FireArmorBreak", "Wizard.NatureConcentration", "Wizard.NatureResurrection", "Wizard.NatureSpeed", "Wizard.NatureDispell" };
			for (int i = 0; i < slots.Length; ++i) {
				// Two rows of five: x = -300 + (i % 5) * 150 gives -300 to 300, and y is 80 for i
				// < 5 and -80 after. For example, i = 5 ("Wizard.FireArmorBreak") is placed at
				// (-300, -80).
				Scenes.Make(slots[i], container.transform, -300f + (i % 5) * 150f, 80f - (i / 5) * 160f);
			}
			Scenes.SetField(p, "_spellContainer", container.transform);
			// The slot prototypes are prefab assets of their own: the popup copies them into its slots.
			Scenes.SetField(p, "_spellLockedPrototype", Asset("SpellLocked", () => {
				var locked = new GameObject("Locked");
				locked.layer = UILayer;
				locked.AddComponent<PPSprite>().startSprite = "spell_locked";
				return locked;
			}).GetComponent<PPSprite>());
			// The spell slot prototype is registered through Asset under "Host/Battle/SpellSlot"
			// when this popup is built.
			Scenes.SetField(p, "_spellPrototype", Asset("SpellSlot", () => {
				var spell = new GameObject("Spell");
				spell.layer = UILayer;
				var s = spell.AddComponent<WizardSpellsPopupSpell>();
				s.opacityController = spell.AddComponent<PPOpacityController>();
				s.cost = Mesh("Cost", spell.transform, 0f, -50f);
				s.icon = Scenes.Sprite("Icon", spell.transform, null);
				s.button = Scenes.SpriteButton<PPSpriteButton>("Cast", spell.transform, 0f, 0f, "spell");
				// Both buttons point back at the slot component through ComponentReference.
				s.button.ComponentReference = s;
				s.helpButton = Scenes.SpriteButton<PPSpriteButton>("Help", spell.transform, 50f, 50f, "help_icon", 30f, 30f);
				s.helpButton.ComponentReference = s;
				return spell;
			}).GetComponent<WizardSpellsPopupSpell>());
			return go;
		}

		#endregion

		#region Helpers

		/// <summary>A prefab asset of the battle (not a Resources path of the game), loaded at once.</summary>
		static GameObject Asset(string name, Func<GameObject> build)
		{
			// All battle assets share the "Host/Battle/" prefix with BattleScenePrefab, so an
			// asset name must not be "BattleScene".
			var path = "Host/Battle/" + name;
			Scenes.Prefab(path, build);
			// Loads the path just handed to Scenes.Prefab, so the registration and the load always
			// use the same string.
			return (GameObject)Resources.Load(path);
		}

		#endregion
	}
}
