// The engine's part of the map scenes and their prefabs (see Scenes.cs): the world map scene
// "b2_worldmap" (what the engine would load from its scene file) and the prefabs that the map's
// inspector fields point to, built from the game's real classes with blank art.
using System;
using System.Collections.Generic;
using Braveland.Book2.UI;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Builds the world map scene and the prefabs its components point to, entirely in code.
	/// Register only hands over the two builder delegates. BuildWorldMap, when called, makes the
	/// cameras, the map's root components, the view and the hero, the node graph, the HUD and then
	/// the prototypes, in that order. The one piece of state shared between methods is the static
	/// Branches array used by the skill tree.
	/// </summary>
	public static class MapScenes
	{
		/// <summary>
		/// Taken from Scenes so the UI camera's culling mask, the HUD and every prototype's layer
		/// agree on one value.
		/// </summary>
		const int UILayer = Scenes.UILayer;

		public static void Register()
		{
			// Only the delegate is stored here; BuildWorldMap itself runs later, when the engine
			// loads the scene by this name.
			Engine.RegisterScene("b2_worldmap", BuildWorldMap);
			// Unlike the map's prototypes, the settings popup is registered as a named prefab; its
			// builder returns the GameObject and has no parent holder.
			Scenes.Prefab("SettingsPopup", BuildSettingsPopup);
		}

		// The world map scene

		static void BuildWorldMap()
		{
			// The mask 1 << 0 selects only layer 0, so objects left on the default layer show
			// here, while UILayer objects are drawn by the UI camera below.
			var worldCamera = Scenes.MakeCamera("WorldCamera", cullingMask: 1 << 0);
			// Depth 1 makes this camera render after the world camera, so the UI layer is drawn
			// over the map.
			Scenes.MakeCamera("UICamera", cullingMask: 1 << UILayer, depth: 1f);

			// Prefabs that the map's fields point to lie in an inactive holder: each is an active
			// object there, so a copy made by Instantiate is live at once, as a prefab's is.
			var prototypes = new GameObject("Prototypes");
			// The holder is deactivated before anything is parented to it, so no prototype's
			// components run Awake or Start while they sit there.
			prototypes.SetActive(false);

			// One bundle is shared by the map, the script, every node's sprite and the shop's
			// spell icons; all of them read from the same object.
			var objs = new PPSpriteBundle();
			objs.name = "WorldMapObjects";

			var root = new GameObject("WorldMap");
			var builder = root.AddComponent<WorldMapSceneBuilder>();
			var map = root.AddComponent<Braveland.Book2.WorldMap>();
			var script = root.AddComponent<Braveland.Book2.WorldMapScript>();
			// An empty array is assigned rather than leaving the field unset, so the component
			// starts with no triggers.
			root.AddComponent<WorldMapScriptTriggers>().triggers = new ScriptTrigger[0];
			map.objsBundle = objs;
			map.moveSpeedup = 2f;
			map.moveSpeedupNodeCount = 3;
			// These two values space the dots drawn along roads; the dot's art comes from
			// roadDotPrototype, which BuildPrototypes assigns.
			map.roadDotSpacing = 60f;
			map.roadDotPadding = 30f;
			script.imagesBundle = objs;
			script.attributeRewardsBundle = objs;

			// The map is 2048 x 768 with its top-left corner here; the camera pans over it.
			var viewObject = Scenes.Make("View", null, -512f, 384f);
			var view = viewObject.AddComponent<WorldMapView>();
			// With the top-left at (-512, 384), this size puts the right edge at x = 1536 and the
			// bottom edge at y = -384.
			view.size = new Vector2(2048f, 768f);
			view.limitVisibleArea = true;
			// Visibility is limited, and the radius of 350 is the view's setting for how far a
			// node's surroundings are shown.
			view.nodeVisibleRadius = 350f;

			// The hero is a child of the view object, so it moves with the view's transform; it is
			// given no sprite art.
			var heroObject = Scenes.Sprite("Hero", viewObject.transform, null).gameObject;
			var hero = heroObject.AddComponent<WorldMapHero>();
			hero.idleAnimation = "hero_idle";
			hero.walkAnimation = "hero_walk";
			// The hero's map field takes the WorldMapView, not the WorldMap component.
			hero.map = view;
			hero.speed = 240f;
			map.view = view;
			map.hero = hero;

			var nodes = Scenes.Make("Nodes");
			// The graph is built before the builder's fields are set; builder.nodes then points at
			// this same parent.
			BuildGraph(nodes.transform, objs);

			builder.map = map;
			builder.view = view;
			builder.worldCamera = worldCamera;
			builder.script = script;
			builder.nodes = nodes.transform;

			// The HUD writes the hero and settings buttons into the map, and BuildPrototypes fills
			// the map's prototype fields. Both need the map component created above.
			BuildHud(map);
			BuildPrototypes(map, prototypes.transform);
		}

		/// <summary>
		/// The first chapter's road: the intro, the first followers, the four tutorial battles with
		/// the ice arrows found before the third, a plain battle and a chest that asks first, then a
		/// fork whose two branches lie outside the demo; the winter road leads on to the region's
		/// boss and the story's end.
		/// </summary>
		static void BuildGraph(Transform parent, PPSpriteBundle objs)
		{
			// The enabled flag becomes node.startEnabled. Only the start, neophyte, south and
			// market nodes pass true; every other node waits for an event's enableNodes.
			var start = MakeNode(parent, objs, "10_0", -420f, -120f, true);
			start.isStartNode = true;
			var neophyte = MakeNode(parent, objs, "10_0_1", -300f, -10f, true);
			var battle1 = MakeNode(parent, objs, "10_1", -170f, 80f, false);
			var archer = MakeNode(parent, objs, "10_2", -40f, 10f, false);
			var battle2 = MakeNode(parent, objs, "10_3", 90f, -90f, false);
			var iceArrows = MakeNode(parent, objs, "10_3_1", 150f, -200f, false);
			var battle3 = MakeNode(parent, objs, "10_4", 210f, 0f, false);
			var battle4 = MakeNode(parent, objs, "10_5", 320f, 110f, false);
			var battle5 = MakeNode(parent, objs, "10_6", 430f, 20f, false);
			var fork = MakeNode(parent, objs, "10_7", 540f, -80f, false);
			var winter = MakeNode(parent, objs, "10_8", 660f, -180f, false);
			var summer = MakeNode(parent, objs, "11_0", 680f, 40f, false);
			var boss = MakeNode(parent, objs, "10_9", 900f, -220f, false);
			var chest = MakeNode(parent, objs, "10_2_1", -20f, 170f, false);
			// The road south of the start leads out of the first chapter: outside the demo.
			var south = MakeNode(parent, objs, "10_0_2", -280f, -250f, true);
			// MakeNode sets availableInDemo to true by default, so only the nodes named here, and
			// approach and sandKing later on, are marked as outside the demo.
			winter.availableInDemo = false;
			summer.availableInDemo = false;
			boss.availableInDemo = false;
			south.availableInDemo = false;

			// Connect adds a link only on the first node's list. The order of these calls sets
			// each array's order; start's list ends as neophyte, south and then market, which is
			// added further down.
			Connect(start, neophyte);
			Connect(start, south);
			Connect(neophyte, battle1);
			Connect(battle1, archer);
			Connect(archer, battle2);
			Connect(archer, chest);
			Connect(battle2, iceArrows);
			Connect(iceArrows, battle3);
			Connect(battle3, battle4);
			Connect(battle4, battle5);
			Connect(battle5, fork);
			Connect(fork, winter);
			Connect(fork, summer);
			Connect(winter, boss);

			// Each event's enableNodes names the next stop. The chain runs start → neophyte →
			// battle1 → archer → battle2 and the chest → iceArrows → battle3 → battle4 → battle5 →
			// the fork and both branches.
			var intro = MakeEvent<CustomEvent>(start, "Intro");
			intro.onFire = "ChatIntro";
			intro.enableNodes = new[] { neophyte };

			var join = MakeEvent<CustomEvent>(neophyte, "JoinNeophyte");
			join.onFire = "ChatH1JoinNeophyte";
			join.enableNodes = new[] { battle1 };
			// Only the neophyte and first-battle nodes get a tutorial arrow.
			MakeArrow(neophyte);

			// The two numbers go to battlePower and battlePowerLight. Across the six battles they
			// run 12/10, 20/16, 26/20, 32/26, 40/32 and 60/50, and the second value is lower each
			// time.
			var mission1 = MakeBattle(battle1, "Battle", "mission1", 12f, 10f);
			mission1.onFire = "ChatH1FirstBattle";
			mission1.onComplete = "ChatH1FirstBattleOutro";
			mission1.enableNodes = new[] { archer };
			MakeArrow(battle1);

			var joinArcher = MakeEvent<CustomEvent>(archer, "JoinArcherIce");
			joinArcher.onFire = "ChatH1JoinArcherIce";
			// Two nodes are enabled here, matching archer's two roads: battle2 and the chest.
			joinArcher.enableNodes = new[] { battle2, chest };

			// A chest that asks first: No leaves it for later, Yes frees a Neophyte.
			MakeEvent<CustomEvent>(chest, "ChestWithQuestion").onFire = "ChatH1ZZZChestWithQuestion";

			// Unlike mission1 and mission3, this battle sets no onComplete chat.
			var mission2 = MakeBattle(battle2, "Battle", "mission2", 20f, 16f);
			mission2.onFire = "ChatH1FirstArcherBattle";
			mission2.enableNodes = new[] { iceArrows };

			var foundArrows = MakeEvent<CustomEvent>(iceArrows, "FoundIceArrows");
			foundArrows.onFire = "ChatH1FoundIceArrows";
			foundArrows.enableNodes = new[] { battle3 };

			var mission3 = MakeBattle(battle3, "Battle", "mission3", 26f, 20f);
			mission3.onFire = "ChatH1FirstGhosts";
			mission3.onComplete = "ChatH1FirstGhostsOutro";
			mission3.enableNodes = new[] { battle4 };

			var mission4 = MakeBattle(battle4, "Battle", "mission4", 32f, 26f);
			mission4.onFire = "ChatH1ArcherBandit";
			mission4.enableNodes = new[] { battle5 };

			var mission5 = MakeBattle(battle5, "Battle", "mission5", 40f, 32f);
			// Of all the battles built here, only mission5 is marked as a checkpoint.
			mission5.isCheckpoint = true;
			// The fork asks for a tap on a branch's node, so the branches show with it.
			mission5.enableNodes = new[] { fork, winter, summer };

			// A shop off the start, open from the first step: a spell, an item and two kinds of
			// creature, each with its stock.
			var market = MakeNode(parent, objs, "10_0_3", -480f, 30f, true);
			// Being connected last, the market becomes the third entry in start's connections.
			Connect(start, market);
			var shop = MakeEvent<ShopEvent>(market, "Shop");
			// Battles are built with isBlocking set, while the shop is marked passable instead.
			shop.isPassable = true;
			// The tent is a child of the shop event object, raised 40 units above it.
			Scenes.Sprite("Tent", shop.transform, "shop_tent", 0f, 40f);
			// The last argument is the starting stock: 1 for each spell and the staff, 3 ArcherIce
			// and 5 Neophyte.
			var iceArrow = MakeShopItem<SpellShopItem>(shop, "IceArrow", 1);
			iceArrow.spell = Spell.Find("Wizard.IceArrow");
			iceArrow.cost = 40;
			iceArrow.iconBundle = objs;
			iceArrow.iconSprite = "ice_arrow";
			var fireRain = MakeShopItem<SpellShopItem>(shop, "FireRain", 1);
			fireRain.spell = Spell.Find("Wizard.FireRain");
			fireRain.cost = 60;
			fireRain.iconBundle = objs;
			fireRain.iconSprite = "fire_rain";
			// Item and creature goods set only what they sell; cost and icon are set here for the
			// two spells alone.
			MakeShopItem<PlayerItemShopItem>(shop, "Staff", 1).item = Item.Find("WeaponWStaffSimple");
			MakeShopItem<CreatureShopItem>(shop, "ArcherIce", 3).creature = CreatureMetadata.Find("ArcherIce");
			MakeShopItem<CreatureShopItem>(shop, "Neophyte", 5).creature = CreatureMetadata.Find("Neophyte");

			// The winter branch enables the boss, disables summer and shows the Avalanche effect.
			// The summer branch only disables winter and has no onSelect chat or effect.
			var forkEvent = MakeEvent<ForkEvent>(fork, "Fork");
			forkEvent.onFire = "ChatH1ChooseWinterRoad";
			forkEvent.branches = new[] {
				new ForkEvent.Branch { node = winter, onSelect = "ChatH1ChooseWinterRoadSelect", enableNodes = new[] { boss }, disableNodes = new[] { summer }, effect = MakeEffect(fork, "Avalanche") },
				new ForkEvent.Branch { node = summer, disableNodes = new[] { winter } },
			};

			// The story's end, far outside the demo: beyond the region's boss, the road to the Sand
			// King and his fall.
			var approach = MakeNode(parent, objs, "30_8", 1300f, -60f, false);
			// These last two nodes sit past the view's right edge of 1536 only if the Nodes parent
			// is shifted; at x 1300 and 1420 they lie inside it as placed.
			var sandKing = MakeNode(parent, objs, "30_9", 1420f, 60f, false);
			approach.availableInDemo = false;
			sandKing.availableInDemo = false;
			Connect(boss, approach);
			Connect(approach, sandKing);
			// The region's boss battle is the only one with isBoss set; winning it enables both
			// story-end nodes at once.
			var yeti = MakeBattle(boss, "Battle", "mission6", 60f, 50f);
			yeti.onFire = "ChatH1Boss";
			yeti.onComplete = "ChatH1BossOutro";
			yeti.isBoss = true;
			yeti.enableNodes = new[] { approach, sandKing };
			// The final node gets a chat event only, with no enableNodes.
			MakeEvent<CustomEvent>(sandKing, "SandKingOutro").onFire = "ChatH3SandKingOutro";
		}

		/// <summary>
		/// A node is a sprite button carrying a Node component on the same object. Its sprite draws
		/// from the shared bundle, and its connections start as an empty array so that Connect can
		/// copy it.
		/// </summary>
		static Node MakeNode(Transform parent, PPSpriteBundle objs, string name, float x, float y, bool enabled)
		{
			var button = Scenes.Button<PPSpriteButton>(name, parent, x, y, 80f, 60f);
			// The PPSprite is added to the button's own object and becomes its visual; no sprite
			// name is set here.
			button.visual = button.gameObject.AddComponent<PPSprite>();
			button.visual.spriteBundle = objs;
			var node = button.gameObject.AddComponent<Node>();
			node.startEnabled = enabled;
			node.availableInDemo = true;
			// This must not be left null: Connect builds a List from this array, and a List built
			// from null throws ArgumentNullException.
			node.connections = new Node[0];
			return node;
		}

		/// <summary>A straight road, made by the node it starts from.</summary>
		static void Connect(Node from, Node to)
		{
			// A new list is made from the current array with `to` appended, and the result
			// replaces the array. Calling this twice with the same pair adds a duplicate entry,
			// and no link back from `to` is ever made.
			var list = new List<Node>(from.connections) { to };
			from.connections = list.ToArray();
		}

		static T MakeEvent<T>(Node node, string name) where T : NodeEvent
		{
			// Each event lives on its own child object under the node, named by the caller.
			return Scenes.Make(name, node.transform).AddComponent<T>();
		}

		/// <summary>Goods of a shop, with the stock it starts with.</summary>
		static T MakeShopItem<T>(ShopEvent shop, string name, int amount) where T : ShopItem
		{
			// The goods are children of the shop event's object, and each starts with the stock
			// amount given.
			var item = Scenes.Make(name, shop.transform).AddComponent<T>();
			item.startAmount = amount;
			return item;
		}

		static BattleEvent MakeBattle(Node node, string name, string levelName, float power, float powerLight)
		{
			var battle = MakeEvent<BattleEvent>(node, name);
			battle.levelName = levelName;
			battle.battlePower = power;
			battle.battlePowerLight = powerLight;
			// Every battle made through this helper is blocking; none of the callers change that
			// flag.
			battle.isBlocking = true;
			return battle;
		}

		/// <summary>The tutorial arrow over a node, shown once the story enables it.</summary>
		static TutorialVisualScript MakeArrow(Node node)
		{
			// The same trailing -1 argument is also passed for the shop's Slots container.
			var go = Scenes.Make("TutorialArrow", node.transform, 0f, 0f, -1f);
			var visual = go.AddComponent<PPOpacityController>();
			var arrow = go.AddComponent<TutorialVisualScript>();
			// The arrow starts disabled. Its opacity controller is shared with the arrow sprite
			// below, so driving the controller shows or hides the sprite.
			arrow.startEnabled = false;
			arrow.visual = visual;
			var sprite = Scenes.Sprite("Arrow", go.transform, "tutorial_arrow", 0f, 70f);
			sprite.opacityController = visual;
			return arrow;
		}

		/// <summary>What a taken branch shows (kept outside the event's own visuals).</summary>
		static PPOpacityController MakeEffect(Node node, string name)
		{
			var at = node.transform.localPosition;
			// The effect is placed as a sibling of the node, not a child, offset by (+60, -50).
			// For the fork at (540, -80) this gives (600, -130).
			var go = Scenes.Make(name, node.transform.parent, at.x + 60f, at.y - 50f);
			var effect = go.AddComponent<PPOpacityController>();
			// The effect starts fully transparent and stays hidden until the taken branch raises
			// its opacity.
			effect.startOpacity = 0f;
			// The sprite name is the effect's name in lower case, so "Avalanche" looks up
			// "avalanche".
			var sprite = Scenes.Sprite("Sprite", go.transform, name.ToLowerInvariant());
			sprite.opacityController = effect;
			return effect;
		}

		// The HUD

		static void BuildHud(Braveland.Book2.WorldMap map)
		{
			var hud = Scenes.Make("HUD");
			// Putting the HUD root on UILayer keeps it out of the world camera, which sees only
			// layer 0, and in the UI camera.
			hud.layer = UILayer;

			var gold = Scenes.Make("GoldBar", hud.transform, -440f, 350f);
			Scenes.Sprite("Icon", gold.transform, "icon_gold", -40f, 0f);
			// The bar keeps only the TextMesh of the created text, not its wrapper.
			gold.AddComponent<WorldMapGoldBar>().goldText = Scenes.Text("Gold", gold.transform).textMesh;

			var xp = Scenes.Make("XPBar", hud.transform, -260f, 350f);
			var xpBar = xp.AddComponent<WorldMapXPBar>();
			xpBar.levelText = Scenes.Text("Level", xp.transform, "", -70f, 0f).textMesh;
			xpBar.xpText = Scenes.Text("XP", xp.transform, "", 0f, 0f).textMesh;
			// The XP fill is a cropped sprite, so the bar can show a part of "xp_fill".
			xpBar.xpFill = Scenes.Make("Fill", xp.transform, 0f, -16f).AddComponent<PPCroppedSprite>();
			xpBar.xpFill.startSprite = "xp_fill";

			var blessing = Scenes.Make("Blessing", hud.transform, -130f, 350f);
			// One opacity controller is given to both the blessing component and its icon sprite,
			// so fading one fades the other.
			var blessingFade = blessing.AddComponent<PPOpacityController>();
			blessing.AddComponent<WorldMapBlessingIcon>().opacityController = blessingFade;
			Scenes.Sprite("Icon", blessing.transform, "icon_blessing").opacityController = blessingFade;

			// The HUD's two buttons are handed to the map, which owns their handling.
			map.heroMenuButton = Scenes.SpriteButton("HeroMenu", hud.transform, 440f, -320f, "button_hero", 100f, 100f);
			map.settingsMenuButton = Scenes.SpriteButton("Settings", hud.transform, 460f, 340f, "button_settings", 70f, 70f);
		}

		// The prefabs that the map's fields point to

		static void BuildPrototypes(Braveland.Book2.WorldMap map, Transform holder)
		{
			// Road dots and the move marker are plain GameObjects, since the map's fields take
			// objects rather than components.
			map.roadDotPrototype = Scenes.Sprite("RoadDot", holder, "road_dot").gameObject;
			map.moveTargetPrototype = Scenes.Sprite("MoveTarget", holder, "move_target").gameObject;
			map.buyGamePopupPrototype = BuildBuyGamePopup(holder);
			map.chatPrototype = BuildChat(holder);
			map.rewardPopupPrototype = BuildRewardPopup(holder);
			map.infoPopupPrototype = BuildInfoPopup<InfoPopup>("InfoPopup", holder);
			// BuildInfoPopup leaves finishing to its caller so that a subtype can add fields
			// first; this plain one needs nothing more, so it is finished here.
			Scenes.FinishPopup(map.infoPopupPrototype.gameObject);
			map.itemInfoPopupPrototype = BuildItemInfoPopup(holder);
			map.unitInfoShortPopupPrototype = BuildUnitInfoPopup(holder);
			map.tutorialMessagePrototype = Scenes.BuildTutorialMessage<BattleTutorialMessage>("TutorialMessage", holder);
			// The arrow message prototype must exist before the army and shop popups are built,
			// because both receive it.
			map.tutorialMessageArrowPrototype = Scenes.BuildTutorialMessage<BattleTutorialMessageArrow>("TutorialArrowMessage", holder);

			// The hero's screen, the army and the skills open one another through their tabs.
			var hero = BuildHeroPopup(holder);
			// All three tab popups are built first and linked afterwards, because each refers to
			// another that would not exist yet otherwise.
			var army = BuildArmyPopup(holder, map.tutorialMessageArrowPrototype);
			var skills = BuildSkillsPopup(holder);
			hero.armyPopupPrototype = army;
			// The skills tabs refer to the skills popup's GameObject, while the skills popup
			// refers to the hero and army popups as components.
			hero.skillsButton.ObjectReference = skills.gameObject;
			army.heroPopupPrototype = hero;
			army.skillsButton.ObjectReference = skills.gameObject;
			skills.heroButton.ComponentReference = hero;
			skills.armyButton.ComponentReference = army;
			map.heroPopupPrototype = hero;
			map.armyPopupPrototype = army;
			// The level-up popup receives the skills popup so it can open the skill tree from
			// there.
			map.levelUpPopupPrototype = BuildLevelUpPopup(holder, skills);
			map.shopPopupPrototype = BuildShopPopup(holder, map.tutorialMessageArrowPrototype);
		}

		/// <summary>The shop: a row of cards, the hero's gold and Close (the cards are made from Slot).</summary>
		static ShopPopup BuildShopPopup(Transform holder, BattleTutorialMessageArrow tutorialMessage)
		{
			var go = Scenes.PopupObject("ShopPopup", holder);
			// The narrow background; the popup widens it itself for more than three cards.
			go.GetComponent<PPSprite>().startSprite = "back";
			var popup = go.AddComponent<ShopPopup>();
			Scenes.Text("Title", go.transform, "Shop", 0f, 182f);
			popup.closeButton = Scenes.SpriteButton("Close", go.transform, 280f, 177f, "button_close", 60f, 60f);
			Scenes.Sprite("Coin", go.transform, "icon_gold", -40f, -198f);
			popup.goldText = Scenes.Text("Gold", go.transform, "", 28f, -203f).textMesh;
			// Cards are laid out under this container, 200 units apart.
			popup.slots = Scenes.Make("Slots", go.transform, 0f, 0f, -1f).transform;
			popup.slotsSpacing = 200f;
			// The card prototype lives in the holder, not under the popup, so Instantiate copies
			// it rather than moving it.
			popup.slotPrototype = BuildShopSlot(holder);
			popup.tutorialMessagePrototype = tutorialMessage;
			Scenes.FinishPopup(go);
			return popup;
		}

		/// <summary>A card of the shop: the goods' picture, what it costs with Buy, its stock and Hint.</summary>
		static ShopPopupItemSlot BuildShopSlot(Transform holder)
		{
			var go = Scenes.Make("Slot", holder);
			// Made with Scenes.Make rather than PopupObject, so the UI layer is set here by hand.
			go.layer = UILayer;
			var slot = go.AddComponent<ShopPopupItemSlot>();
			slot.opacityController = go.AddComponent<PPOpacityController>();
			go.AddComponent<PPSprite>().startSprite = "shop_card";
			// The picture has no art of its own; the shop fills it from what each card sells.
			slot.image = Scenes.Sprite("Image", go.transform, null, 0f, 30f);
			var sold = Scenes.Make("Sold", go.transform, 0f, 30f);
			// The Sold overlay has its own opacity controller, separate from the card's.
			slot.doneSprite = sold.AddComponent<PPOpacityController>();
			Scenes.Sprite("Sprite", sold.transform, "shop_sold");
			var units = Scenes.Make("Units", go.transform, 0f, -50f);
			slot.unitLabels = units.AddComponent<PPOpacityController>();
			slot.unitText = Scenes.Text("Text", units.transform);
			var amount = Scenes.Make("Amount", go.transform, 60f, 110f);
			slot.amountLabels = amount.AddComponent<PPOpacityController>();
			slot.amountText = Scenes.Text("Text", amount.transform);
			// The hint icon and an art-less button share the point (-60, 110), so the button is
			// the tap target over the icon.
			slot.hintSprite = Scenes.Sprite("HintIcon", go.transform, "icon_hint", -60f, 110f);
			slot.hintButton = Scenes.SpriteButton("Hint", go.transform, -60f, 110f, null, 50f, 50f);
			var buy = Scenes.Make("BuyBox", go.transform, 0f, -110f);
			// The Buy button, coin and price share one controller, so they fade together.
			slot.buyOpacity = buy.AddComponent<PPOpacityController>();
			slot.buyButton = Scenes.SpriteButton("Buy", buy.transform, 0f, 0f, "button_buy", 160f, 50f);
			slot.coinSprite = Scenes.Sprite("Coin", buy.transform, "icon_gold", -30f, 0f);
			slot.priceText = Scenes.Text("Price", buy.transform, "", 20f, 0f).textMesh;
			// The floating-stock animation is its own prototype in the holder, handed to the card.
			slot.amountAnimation = BuildShopAmountAnimation(holder);
			Scenes.FinishPopup(go);
			return slot;
		}

		/// <summary>The old stock that floats off a card when it goes down.</summary>
		static ShopPopupItemSlotAmountAnimation BuildShopAmountAnimation(Transform holder)
		{
			var go = Scenes.Make("AmountAnimation", holder);
			go.layer = UILayer;
			var animation = go.AddComponent<ShopPopupItemSlotAmountAnimation>();
			animation.opacityController = go.AddComponent<PPOpacityController>();
			// The animation moves its own transform, at speed 1 and factor 1.
			animation.targetTransform = go.transform;
			animation.label = Scenes.Text("Label", go.transform);
			animation.speed = 1f;
			animation.transformFactor = 1f;
			Scenes.FinishPopup(go);
			return animation;
		}

		static Braveland.Book2.UI.HeroPopup BuildHeroPopup(Transform holder)
		{
			var go = Scenes.PopupObject("HeroPopup", holder);
			var popup = go.AddComponent<Braveland.Book2.UI.HeroPopup>();
			popup.level = Scenes.Text("Level", go.transform, "", -300f, 200f).textMesh;
			popup.xp = Scenes.Text("XP", go.transform, "", -150f, 200f).textMesh;
			popup.xpFill = Scenes.Make("XPFill", go.transform, -150f, 180f).AddComponent<PPCroppedSprite>();
			popup.xpFill.startSprite = "xp_fill";
			popup.attributesContainer = Scenes.Make("Attributes", go.transform, 150f, 120f).transform;
			// There is one row per attribute in the tables, 50 units below the one before: the row
			// at index 2 sits at y = -100. Each row is named by the attribute's ToString().
			var attributes = Braveland.Book2.GameData.Tables.AvailableAttributes;
			for (int i = 0; i < attributes.Length; i++) {
				var a = Scenes.Make(attributes[i].ToString(), popup.attributesContainer, 0f, -50f * i);
				var attribute = a.AddComponent<HeroPopupAttribute>();
				attribute.attribute = attributes[i];
				attribute.icon = Scenes.Sprite("Icon", a.transform, null, -40f, 0f);
				// The label's text in the scene is the format the attribute fills in.
				attribute.value = Scenes.Text("Value", a.transform, "{0}: {1} {2}", 60f, 0f);
				// The hint button covers a 200 × 44 area at the row's origin.
				attribute.hintButton = Scenes.Button<PPButton>("Hint", a.transform, 0f, 0f, 200f, 44f);
			}
			var slots = Braveland.Book2.GameData.Tables.ItemSlots;
			popup.slotContainers = new Transform[slots.Length];
			for (int i = 0; i < slots.Length; i++) {
				// Containers run along x = -300 + 110·i: -300, -190, -80 and so on, each named
				// after its slot.
				popup.slotContainers[i] = Scenes.Make(slots[i].ToString(), go.transform, -300f + 110f * i, 40f).transform;
			}
			popup.slotPrototype = BuildHeroSlot(holder);
			popup.itemsPopupPrototype = BuildHeroItemsPopup(holder);
			popup.tooltipPrototype = BuildTooltip<Tooltip>("Tooltip", holder);
			// BuildTooltip does not finish the object itself, so it is finished here after it has
			// been created.
			Scenes.FinishPopup(popup.tooltipPrototype.gameObject);
			popup.okButton = Scenes.SpriteButton("OK", go.transform, 0f, -250f, "button_ok", 140f, 60f);
			popup.armyButton = Scenes.SpriteButton("ArmyTab", go.transform, -100f, 280f, "tab_army", 160f, 50f);
			popup.skillsButton = Scenes.SpriteButton("SkillsTab", go.transform, 100f, 280f, "tab_skills", 160f, 50f);
			Scenes.FinishPopup(go);
			return popup;
		}

		/// <summary>An equipment slot of the hero's screen (named by the slot it is put in).</summary>
		static HeroPopupSlot BuildHeroSlot(Transform holder)
		{
			var go = Scenes.Make("Slot", holder);
			go.layer = UILayer;
			var slot = go.AddComponent<HeroPopupSlot>();
			slot.opacityController = go.AddComponent<PPOpacityController>();
			// The sprite and the sprite button share the slot's object, and the button draws with
			// that sprite.
			slot.buttonImage = go.AddComponent<PPSprite>();
			slot.button = go.AddComponent<PPSpriteButton>();
			slot.button.visual = slot.buttonImage;
			// Unity's Rect is (x, y, width, height), so this is a 90 × 90 square centred on the
			// slot.
			slot.button.TouchArea = new Rect(-45f, -45f, 90f, 90f);
			slot.itemImage = Scenes.Sprite("Item", go.transform, null);
			slot.isNewImage = Scenes.Make("New", go.transform, 30f, 30f).AddComponent<ParticleReference>();
			Scenes.FinishPopup(go);
			return slot;
		}

		static Braveland.Book2.UI.HeroItemsPopup BuildHeroItemsPopup(Transform holder)
		{
			var go = Scenes.PopupObject("HeroItemsPopup", holder);
			var popup = go.AddComponent<Braveland.Book2.UI.HeroItemsPopup>();
			popup.itemsContainer = Scenes.Make("Items", go.transform, -150f, 150f).transform;
			// Cards go in two columns; the negative y spacing steps each row downward.
			popup.columns = 2;
			popup.itemSpacing = new Vector2(300f, -150f);
			popup.okButton = Scenes.SpriteButton("OK", go.transform, 0f, -250f, "button_ok", 140f, 60f);
			popup.itemPrototype = BuildItemCard(holder);
			Scenes.FinishPopup(go);
			return popup;
		}

		/// <summary>An item's card: tap it to put it on or take it off; Sell sells it.</summary>
		static HeroItemsPopupItem BuildItemCard(Transform holder)
		{
			var go = Scenes.Make("ItemCard", holder);
			go.layer = UILayer;
			var card = go.AddComponent<HeroItemsPopupItem>();
			card.opacityController = go.AddComponent<PPOpacityController>();
			card.overlay = go.AddComponent<PPSprite>();
			card.overlay.startSprite = "item_frame";
			// Only the name of the selected frame is stored; the card swaps it into the overlay
			// when needed.
			card.selectedOverlaySprite = "item_frame_selected";
			card.itemButton = go.AddComponent<PPButton>();
			// The tap area spans x -140 to 60, so it stops short of the Sell button at x 110,
			// whose 70-wide sprite covers about 75 to 145.
			card.itemButton.TouchArea = new Rect(-140f, -60f, 200f, 120f);
			card.itemImage = Scenes.Sprite("Icon", go.transform, null, -90f, 0f);
			card.iconButton = Scenes.Button<PPButton>("IconButton", go.transform, -90f, 0f, 80f, 80f);
			card.isAcceptedImage = Scenes.Sprite("Equipped", go.transform, "item_equipped", -120f, 40f);
			card.isNewImage = Scenes.Make("New", go.transform, -60f, 40f).AddComponent<ParticleReference>();
			card.title = Scenes.Text("Title", go.transform, "", 20f, 40f);
			card.description = Scenes.Text("Description", go.transform, "", 20f, 0f);
			card.minLevelText = Scenes.Text("MinLevel", go.transform, "", 20f, -25f);
			// The minimum-level text starts hidden.
			card.minLevelText.opacity = 0f;
			card.attributeContainer = Scenes.Make("Attributes", go.transform, 100f, -40f).transform;
			card.attributeSpacing = 60f;
			// Each call to BuildAttribute makes a separate prototype, so the card and the item
			// info popup never share one.
			card.attributePrototype = BuildAttribute(holder);
			card.sellButton = Scenes.SpriteButton("Sell", go.transform, 110f, 40f, "button_sell", 70f, 40f);
			// The sell price is a child of the Sell button and moves with it.
			card.sellCostText = Scenes.Text("Price", card.sellButton.transform).textMesh;
			Scenes.FinishPopup(go);
			return card;
		}

		/// <summary>
		/// The tooltip is not finished here; each caller finishes it after any extra setup of its
		/// own.
		/// </summary>
		static T BuildTooltip<T>(string name, Transform holder) where T : Tooltip
		{
			var go = Scenes.Make(name, holder);
			go.layer = UILayer;
			var fade = go.AddComponent<PPOpacityController>();
			go.AddComponent<PPSprite>().startSprite = "tultip";
			var tooltip = go.AddComponent<T>();
			tooltip.opacityController = fade;
			tooltip.textMesh = Scenes.Text("Text", go.transform).textMesh;
			return tooltip;
		}

		static Braveland.Book2.UI.ArmyPopup BuildArmyPopup(Transform holder, BattleTutorialMessageArrow tutorialMessage)
		{
			var go = Scenes.PopupObject("ArmyPopup", holder);
			var popup = go.AddComponent<Braveland.Book2.UI.ArmyPopup>();
			popup.tutorialMessagePrototype = tutorialMessage;
			popup.starCount = Scenes.Text("Stars", go.transform, "", 300f, 200f).textMesh;
			popup.starSprite = "star_big";
			// The number of battle-army slots comes from the game tables, placed at x = -300 +
			// 120·i.
			int small = Braveland.GameData.Tables.StoryPlayerSlotCount;
			popup.smallSlots = new Transform[small];
			for (int i = 0; i < small; i++) {
				popup.smallSlots[i] = Scenes.Make("Slot" + (i + 1), go.transform, -300f + 120f * i, 170f).transform;
			}
			// Eight owned-unit places form a 4 × 2 grid: column i % 4 and row i / 4. For i = 5
			// that gives (-330 + 220, 20 - 170) = (-110, -150).
			popup.bigSlots = new Transform[8];
			for (int i = 0; i < popup.bigSlots.Length; i++) {
				popup.bigSlots[i] = Scenes.Make("Unit" + (i + 1), go.transform, -330f + 220f * (i % 4), 20f - 170f * (i / 4)).transform;
			}
			popup.smallSlotPrototype = BuildArmySmallSlot(holder);
			popup.bigSlotPrototype = BuildArmyBigSlot(holder);
			popup.bigSlotLockedPrototype = Scenes.Sprite("Locked", holder, "unit_locked");
			// The locked overlay is a plain sprite, so its layer is set here rather than by a
			// helper.
			popup.bigSlotLockedPrototype.gameObject.layer = UILayer;
			popup.okButton = Scenes.SpriteButton("OK", go.transform, 0f, -300f, "button_ok", 140f, 60f);
			popup.heroButton = Scenes.SpriteButton("HeroTab", go.transform, -100f, 280f, "tab_hero", 160f, 50f);
			popup.skillsButton = Scenes.SpriteButton("SkillsTab", go.transform, 100f, 280f, "tab_skills", 160f, 50f);
			Scenes.FinishPopup(go);
			return popup;
		}

		/// <summary>A unit in the battle army (tap to take it out).</summary>
		static ArmyPopupUnitSmall BuildArmySmallSlot(Transform holder)
		{
			var go = Scenes.Make("InArmy", holder);
			go.layer = UILayer;
			var slot = go.AddComponent<ArmyPopupUnitSmall>();
			slot.opacityController = go.AddComponent<PPOpacityController>();
			slot.button = go.AddComponent<PPSpriteButton>();
			// A 100 × 100 tap square centred on the icon; the remove mark sits at its top-right
			// corner.
			slot.button.TouchArea = new Rect(-50f, -50f, 100f, 100f);
			slot.icon = Scenes.Sprite("Icon", go.transform, null);
			slot.removeIcon = Scenes.Sprite("Remove", go.transform, "icon_remove", 35f, 35f);
			Scenes.FinishPopup(go);
			return slot;
		}

		/// <summary>A unit the hero has (tap to put it in the battle army, Help for its card).</summary>
		static ArmyPopupUnitBig BuildArmyBigSlot(Transform holder)
		{
			var go = Scenes.Make("Unit", holder);
			go.layer = UILayer;
			var slot = go.AddComponent<ArmyPopupUnitBig>();
			slot.opacityController = go.AddComponent<PPOpacityController>();
			slot.button = go.AddComponent<PPSpriteButton>();
			// The owned-unit card has a larger 180 × 140 tap area than the army slot.
			slot.button.TouchArea = new Rect(-90f, -70f, 180f, 140f);
			slot.icon = Scenes.Sprite("Icon", go.transform, null);
			slot.star = Scenes.Sprite("Stars", go.transform, null, 0f, 55f);
			slot.count = Scenes.Text("Count", go.transform, "", 0f, -55f).textMesh;
			slot.helpButton = Scenes.SpriteButton("Help", go.transform, 70f, 50f, "button_help", 40f, 40f);
			Scenes.FinishPopup(go);
			return slot;
		}

		/// <summary>The skill tree: a place for each skill of the tables, named by its id.</summary>
		static Braveland.Book2.UI.SkillsPopup BuildSkillsPopup(Transform holder)
		{
			var go = Scenes.PopupObject("SkillsPopup", holder);
			var popup = go.AddComponent<Braveland.Book2.UI.SkillsPopup>();
			popup.slotsContainer = Scenes.Make("Skills", go.transform).transform;
			// Each skill gets an object named by its id. The column is its branch's index in
			// Branches, and the row is how many earlier skills share that branch; TryGetValue
			// gives 0 the first time. The first two skills whose ids start with "Ice" land at
			// (-180, 150) and (-180, 50).
			var skills = Braveland.Book2.GameData.Tables.Skills;
			var columns = new Dictionary<string, int>();
			for (int i = 0; i < skills.Length; i++) {
				string branch = BranchOf(skills[i].Id);
				columns.TryGetValue(branch, out int row);
				columns[branch] = row + 1;
				int column = Array.IndexOf(Branches, branch);
				Scenes.Make(skills[i].Id, popup.slotsContainer, -360f + 180f * column, 150f - 100f * row);
			}
			// Only the first three branches get a branch object and an unlock variable. The
			// variables line up with Fire, Ice and Nature by index, while the Might and Wisdom
			// columns get skill places only.
			popup.branches = new Braveland.Book2.UI.SkillsPopupBranch[3];
			string[] variables = { "enableFireBranch", "enableIceBranch", "enableNatureBranch" };
			for (int i = 0; i < popup.branches.Length; i++) {
				var b = Scenes.Make(Branches[i] + "Branch", go.transform, -360f + 180f * i, 0f);
				var branch = b.AddComponent<Braveland.Book2.UI.SkillsPopupBranch>();
				branch.variable = variables[i];
				// The animated variable's name is the plain one with "Animated" appended, such as
				// "enableFireBranchAnimated".
				branch.animatedVariable = variables[i] + "Animated";
				branch.branchSprite = Scenes.Sprite("Branch", b.transform, "branch_" + Branches[i].ToLowerInvariant());
				branch.lockSprite = Scenes.Sprite("Lock", b.transform, "branch_lock");
				branch.branchLockSprite = Scenes.Sprite("Unlock", b.transform, "branch_unlock");
				// The Unlock sprite starts hidden under the Lock sprite.
				branch.branchLockSprite.opacity = 0f;
				popup.branches[i] = branch;
			}
			popup.starsText = Scenes.Text("Points", go.transform, "", 300f, 220f);
			popup.slotPrototype = BuildSkillSlot(holder);
			popup.tooltipPrototype = BuildSkillTooltip(holder);
			popup.learnEffectPrototype = Scenes.Sprite("LearnEffect", holder, "learn_effect").gameObject;
			popup.learnEffectPrototype.layer = UILayer;
			// An empty array is assigned, so this popup has no tutorial arrows.
			popup.tutorialArrows = new PPOpacityController[0];
			popup.okButton = Scenes.SpriteButton("OK", go.transform, 0f, -300f, "button_ok", 140f, 60f);
			popup.heroButton = Scenes.SpriteButton("HeroTab", go.transform, -100f, 280f, "tab_hero", 160f, 50f);
			popup.armyButton = Scenes.SpriteButton("ArmyTab", go.transform, 100f, 280f, "tab_army", 160f, 50f);
			Scenes.FinishPopup(go);
			return popup;
		}

		static readonly string[] Branches = { "Fire", "Ice", "Nature", "Might", "Wisdom" };

		/// <summary>
		/// This matches the id's start against the names in array order using an ordinal
		/// comparison, and the first match wins. An id that matches none falls into the last
		/// branch, Wisdom, whose column is 4 at x = 360. A null id throws on StartsWith.
		/// </summary>
		static string BranchOf(string id)
		{
			foreach (var b in Branches) {
				if (id.StartsWith(b, StringComparison.Ordinal)) {
					return b;
				}
			}
			return Branches[Branches.Length - 1];
		}

		static Braveland.Book2.UI.SkillsPopupSlot BuildSkillSlot(Transform holder)
		{
			var go = Scenes.Make("Skill", holder);
			go.layer = UILayer;
			var slot = go.AddComponent<Braveland.Book2.UI.SkillsPopupSlot>();
			slot.opacityController = go.AddComponent<PPOpacityController>();
			slot.icon = go.AddComponent<PPSprite>();
			slot.button = go.AddComponent<PPSpriteButton>();
			// An 80 × 80 tap square centred on the skill icon.
			slot.button.TouchArea = new Rect(-40f, -40f, 80f, 80f);
			var cost = Scenes.Make("Cost", go.transform, 0f, -40f);
			slot.cost = cost.AddComponent<PPOpacityController>();
			slot.costText = Scenes.Text("Text", cost.transform);
			Scenes.FinishPopup(go);
			// A tap on the slot opens its tooltip; the popup finds the slot through the button.
			slot.button.ComponentReference = slot;
			return slot;
		}

		static Braveland.Book2.UI.SkillTooltip BuildSkillTooltip(Transform holder)
		{
			var tooltip = BuildTooltip<Braveland.Book2.UI.SkillTooltip>("SkillTooltip", holder);
			var go = tooltip.gameObject;
			// The tooltip takes touches over a 300 × 160 area through its TouchLayerArea.
			var area = go.AddComponent<TouchLayerArea>();
			area.TouchArea = new Rect(-150f, -80f, 300f, 160f);
			var content = Scenes.Make("Content", go.transform).transform;
			// The body text is moved under Content, so every text and the Learn button share one
			// parent.
			tooltip.textMesh.transform.parent = content;
			// These fields are set by their names as strings, so renaming a field in SkillTooltip
			// would not be caught when compiling.
			Scenes.SetField(tooltip, "layer", area);
			Scenes.SetField(tooltip, "content", content);
			Scenes.SetField(tooltip, "titleText", Scenes.Text("Title", content, "", 0f, 60f));
			Scenes.SetField(tooltip, "costText", Scenes.Text("Cost", content, "", 120f, 60f));
			Scenes.SetField(tooltip, "messageText", Scenes.Text("Message", content, "", 0f, -40f));
			tooltip.button = Scenes.SpriteButton("Learn", content, 0f, -60f, "button_learn", 120f, 50f);
			// The Learn button gets an opacity controller on its own object, apart from the
			// tooltip's.
			tooltip.button.gameObject.AddComponent<PPOpacityController>();
			Scenes.FinishPopup(go);
			return tooltip;
		}

		static Braveland.Book2.UI.LevelUpPopup BuildLevelUpPopup(Transform holder, Popup skills)
		{
			var go = Scenes.PopupObject("LevelUpPopup", holder);
			var popup = go.AddComponent<Braveland.Book2.UI.LevelUpPopup>();
			popup.level = Scenes.Text("Level", go.transform, "", 0f, 120f).textMesh;
			popup.leadership = Scenes.Text("Leadership", go.transform, "", 0f, 40f).textMesh;
			popup.rewardText = Scenes.Text("Reward", go.transform, "", 0f, -30f).textMesh;
			popup.button = Scenes.SpriteButton("OK", go.transform, 0f, -130f, "button_ok", 140f, 60f);
			// The parameter is typed as the base Popup; the caller passes the skills popup.
			popup.skillPopupPrototype = skills;
			Scenes.FinishPopup(go);
			return popup;
		}

		/// <summary>The dialogue box at the bottom of the screen; a tap anywhere goes to it while it shows.</summary>
		static Chat BuildChat(Transform holder)
		{
			var go = Scenes.Make("Chat", holder);
			go.layer = UILayer;
			go.AddComponent<TouchLayerArea>().FullScreen = true;
			var fade = go.AddComponent<PPOpacityController>();
			var chat = go.AddComponent<Chat>();
			chat.opacityController = fade;
			// The box starts 250 units off its place, and the rolls start 40 units off theirs; the
			// text types at speed 40.
			chat.startOffset = -250f;
			chat.rollStartOffset = 40f;
			chat.typeSpeed = 40f;
			chat.background = Scenes.Make("Background", go.transform).AddComponent<PPCroppedSprite>();
			chat.background.startSprite = "chat_back";
			// Both rolls use the same "chat_roll" art at mirrored x positions, ±430.
			chat.leftRoll = Scenes.Sprite("LeftRoll", go.transform, "chat_roll", -430f, 0f).transform;
			chat.rightRoll = Scenes.Sprite("RightRoll", go.transform, "chat_roll", 430f, 0f).transform;
			chat.chatMessagePrototype = BuildChatMessage(holder);
			chat.chatMessageEmptyPrototype = BuildChatMessageEmpty(holder);
			chat.chatMessageQuestionPrototype = BuildChatMessageQuestion(holder);
			Scenes.FinishPopup(go);
			return chat;
		}

		/// <summary>A line with the speaker's portrait, on the left or (mirrored) on the right.</summary>
		static ChatMessage BuildChatMessage(Transform holder)
		{
			var go = Scenes.Make("Message", holder);
			go.layer = UILayer;
			var message = go.AddComponent<ChatMessage>();
			message.opacityController = go.AddComponent<PPOpacityController>();
			message.bubble = Scenes.Sprite("Bubble", go.transform, "chat_bubble", 60f, 0f);
			message.portrait = Scenes.Make("Portrait", go.transform, -340f, 10f).AddComponent<PPSprite>();
			message.portraitTransform = message.portrait.transform;
			// Only the portrait is listed for inverting, so a speaker on the right mirrors the
			// portrait and not the bubble or text.
			message.invertTransforms = new[] { message.portraitTransform };
			message.text = Scenes.Text("Text", go.transform, "", 60f, 0f).textMesh;
			message.fastForward = Scenes.Sprite("Next", go.transform, "chat_next", 380f, -60f);
			// The wrap length is 50, ten less than the narration and question boxes use.
			message.wrapLength = 50;
			Scenes.FinishPopup(go);
			return message;
		}

		static ChatMessageEmpty BuildChatMessageEmpty(Transform holder)
		{
			var go = Scenes.Make("Narration", holder);
			go.layer = UILayer;
			var message = go.AddComponent<ChatMessageEmpty>();
			message.opacityController = go.AddComponent<PPOpacityController>();
			message.text = Scenes.Text("Text", go.transform).textMesh;
			message.fastForward = Scenes.Sprite("Next", go.transform, "chat_next", 380f, -60f);
			message.wrapLength = 60;
			Scenes.FinishPopup(go);
			return message;
		}

		/// <summary>A question with one button a answer (the buttons are made from Answer).</summary>
		static ChatMessageQuestion BuildChatMessageQuestion(Transform holder)
		{
			var go = Scenes.Make("Question", holder);
			go.layer = UILayer;
			var message = go.AddComponent<ChatMessageQuestion>();
			message.opacityController = go.AddComponent<PPOpacityController>();
			message.text = Scenes.Text("Text", go.transform, "", 0f, 30f).textMesh;
			message.fastForward = Scenes.Sprite("Next", go.transform, "chat_next", 380f, -60f);
			message.buttonsContainer = Scenes.Make("Answers", go.transform, 0f, -40f).transform;
			message.buttonsSpacing = 240f;
			message.buttonTextWrap = 20;
			message.wrapLength = 60;
			// The question is finished before its Answer button is built. The button is a separate
			// prototype in the holder, with its own layer, opacity controller and text, and it is
			// finished on its own.
			Scenes.FinishPopup(go);
			var answer = Scenes.SpriteButton("Answer", holder, 0f, 0f, "chat_answer", 220f, 50f);
			answer.gameObject.layer = UILayer;
			answer.gameObject.AddComponent<PPOpacityController>();
			Scenes.Text("Text", answer.transform);
			Scenes.FinishPopup(answer.gameObject);
			message.buttonPrototype = answer;
			return message;
		}

		static RewardPopup BuildRewardPopup(Transform holder)
		{
			var go = Scenes.PopupObject("RewardPopup", holder);
			var popup = go.AddComponent<RewardPopup>();
			popup.text = Scenes.Text("Text", go.transform, "", 0f, 110f).textMesh;
			popup.image = Scenes.Sprite("Image", go.transform, null, 0f, 0f);
			popup.imageCenterOffset = 10f;
			// The count text has its own controller, so it can be hidden while the image still
			// shows.
			var imageText = Scenes.Make("Count", go.transform, 50f, -40f);
			popup.imageTextOpacityController = imageText.AddComponent<PPOpacityController>();
			popup.imageText = Scenes.Text("Text", imageText.transform).textMesh;
			popup.hintSprite = Scenes.Sprite("HintIcon", go.transform, "icon_hint", 140f, 40f);
			// As on the shop card, an art-less button over the hint icon at (140, 40) takes the
			// tap.
			popup.hintButton = Scenes.SpriteButton("Hint", go.transform, 140f, 40f, null, 60f, 60f);
			popup.okButton = Scenes.SpriteButton("OK", go.transform, 0f, -130f, "button_ok", 140f, 60f);
			Scenes.FinishPopup(go);
			return popup;
		}

		static T BuildInfoPopup<T>(string name, Transform holder) where T : InfoPopup
		{
			var go = Scenes.PopupObject(name, holder);
			var popup = go.AddComponent<T>();
			// The fields are filled by name through Scenes.SetField; the popup is left unfinished
			// so callers can add more before FinishPopup.
			Scenes.SetField(popup, "_title", Scenes.Text("Title", go.transform, "", 0f, 130f).textMesh);
			Scenes.SetField(popup, "_image", Scenes.Sprite("Image", go.transform, null, -130f, 20f));
			Scenes.SetField(popup, "_description", Scenes.Text("Description", go.transform, "", 60f, 20f));
			Scenes.SetField(popup, "_comment", Scenes.Text("Comment", go.transform, "", 0f, -70f));
			Scenes.SetField(popup, "_okButton", Scenes.SpriteButton("OK", go.transform, 0f, -130f, "button_ok", 140f, 60f));
			return popup;
		}

		static ItemInfoPopup BuildItemInfoPopup(Transform holder)
		{
			var popup = BuildInfoPopup<ItemInfoPopup>("ItemInfoPopup", holder);
			var go = popup.gameObject;
			Scenes.SetField(popup, "_attributes", Scenes.Make("Attributes", go.transform, 0f, -80f).transform);
			// The item info popup spaces its attributes 90 apart, wider than the item card's 60.
			Scenes.SetField(popup, "_attributeSpacing", 90f);
			Scenes.SetField(popup, "_attributePrototype", BuildAttribute(holder));
			Scenes.FinishPopup(go);
			return popup;
		}

		/// <summary>An attribute's icon and value, as the item cards show them.</summary>
		static HeroItemsPopupAttribute BuildAttribute(Transform holder)
		{
			var go = Scenes.Make("Attribute", holder);
			go.layer = UILayer;
			// This prototype is itself inactive, unlike the others that rely on the holder, so a
			// copy made by Instantiate also starts inactive.
			go.SetActive(false);
			var attribute = go.AddComponent<HeroItemsPopupAttribute>();
			attribute.opacityController = go.AddComponent<PPOpacityController>();
			attribute.icon = Scenes.Sprite("Icon", go.transform, null, -20f, 0f);
			attribute.valueText = Scenes.Text("Value", go.transform, "", 20f, 0f).textMesh;
			Scenes.FinishPopup(go);
			return attribute;
		}

		static UnitInfoShortPopup BuildUnitInfoPopup(Transform holder)
		{
			var go = Scenes.PopupObject("UnitInfoShortPopup", holder);
			var popup = go.AddComponent<UnitInfoShortPopup>();
			popup.titleText = Scenes.Text("Title", go.transform, "", 0f, 130f).textMesh;
			popup.image = Scenes.Sprite("Image", go.transform, null, -130f, 20f);
			popup.descriptionText = Scenes.Text("Description", go.transform, "", 60f, 40f);
			popup.specialText = Scenes.Text("Special", go.transform, "", 60f, -40f);
			popup.okButton = Scenes.SpriteButton("OK", go.transform, 0f, -130f, "button_ok", 140f, 60f);
			Scenes.FinishPopup(go);
			return popup;
		}

		static BuyGamePopup BuildBuyGamePopup(Transform holder)
		{
			var go = Scenes.PopupObject("BuyGamePopup", holder);
			var popup = go.AddComponent<BuyGamePopup>();
			Scenes.Text("Title", go.transform, "Full version", 0f, 120f);
			Scenes.Text("Text", go.transform, "This land lies outside the demo.\nBuy the full game to travel on.", 0f, 40f);
			// Buy and Close sit side by side, 90 units either side of the centre.
			popup.purchaseButton = Scenes.SpriteButton("Buy", go.transform, -90f, -110f, "button_buy", 140f, 60f);
			popup.closeButton = Scenes.SpriteButton("Close", go.transform, 90f, -110f, "button_close", 140f, 60f);
			Scenes.FinishPopup(go);
			return popup;
		}

		// Resources prefabs

		/// <summary>The in-game settings (the map's and the battle's): sound, difficulty, the main menu.</summary>
		static GameObject BuildSettingsPopup()
		{
			// It has no parent because it is a standalone Resources prefab, not one of the map's
			// prototypes.
			var go = Scenes.PopupObject("SettingsPopup", null);
			var popup = go.AddComponent<SettingsPopup>();
			Scenes.Text("Title", go.transform, "Settings", 0f, 200f);
			popup.volumeButton = Scenes.SpriteButton("Volume", go.transform, 0f, 120f, "button_sound", 240f, 60f);
			// Three difficulty buttons sit at x -200, 0 and 200. Each uses art numbered 0 to 2 and
			// has a mark below it with its own opacity controller.
			popup.difficultyButtons = new PPButtonBase[3];
			popup.difficultyMarks = new PPOpacityController[3];
			string[] names = { "Easy", "Normal", "Hard" };
			for (int i = 0; i < 3; i++) {
				var button = Scenes.SpriteButton(names[i], go.transform, -200f + 200f * i, 20f, "button_difficulty_" + i, 180f, 60f);
				// The index lets one handler tell which difficulty was tapped: 0 Easy, 1 Normal, 2
				// Hard.
				button.Index = i;
				Scenes.Text("Label", button.transform, names[i]);
				var mark = Scenes.Make("Mark", button.transform, 0f, -40f);
				popup.difficultyMarks[i] = mark.AddComponent<PPOpacityController>();
				Scenes.Sprite("Sprite", mark.transform, "mark_selected");
				popup.difficultyButtons[i] = button;
			}
			popup.menuButton = Scenes.SpriteButton("MainMenu", go.transform, 0f, -90f, "button_menu", 240f, 60f);
			popup.closeButton = Scenes.SpriteButton("Close", go.transform, 0f, -190f, "button_ok", 140f, 60f);
			Scenes.FinishPopup(go);
			// The music and sound switches: the main menu's prefab.
			popup.volumePopup = ((GameObject)Resources.Load(MenuScenes.VolumePopupPath)).GetComponent<SettingsVolumePopup>();
			return go;
		}
	}
}
