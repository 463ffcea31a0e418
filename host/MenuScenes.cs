// The engine's part of the menu scenes and their prefabs (see Scenes.cs): the loader scene (build
// index 0), the main menu "b2_mainmenu", the comics "b2_comics_start", "b2_comics_end_1" and
// "b2_comics_end_2", the loading screens, and the popups that the menu and the game load by their
// Resources paths (PromptPopup, AlertPopup, the credits), built from the game's real classes with
// blank art.
using System;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Builds the menu side of the game from the game's own components with blank art: Register
	/// maps each scene name and prefab path to a builder, and the builders run later, when a scene
	/// or path is asked for. Several builders fetch other prefabs of this file back through
	/// Resources.Load (the settings and volume popups, the chat box and its message), so those
	/// paths must stay registered under the same constants.
	/// </summary>
	public static class MenuScenes
	{
		/// <summary>The layer of the popups: the UI cameras of the map and the battle see it, and so does the menu's camera.</summary>
		const int UILayer = Scenes.UILayer;
		/// <summary>The loading screens' layer: only their own camera sees it, above every scene's.</summary>
		const int LoaderLayer = 30;
		/// <summary>
		/// Passed as the depth of every camera that LoaderCamera makes, for both loading screens.
		/// </summary>
		const float LoaderCameraDepth = 10f;
		/// <summary>Depth of the menu's panels and buttons: behind the popups, which the game puts at z 10.</summary>
		const float MenuZ = 40f;

		// Prefabs that scene fields point to (not loaded by path by the game).
		const string SettingsPopupPath = "Host/Menu/MainMenuSettingsPopup";
		/// <summary>
		/// Internal rather than private, so other classes in the assembly can use the volume
		/// popup's path too.
		/// </summary>
		internal const string VolumePopupPath = "Host/Menu/SettingsVolumePopup";
		const string ChatPath = "Host/Menu/ChatComics";
		const string ChatMessagePath = "Host/Menu/ChatComicsMessage";

		/// <summary>
		/// Only stores builders, nothing is built here. The lambdas and method groups run when the
		/// engine loads that scene or when Resources.Load asks for that path, so registration order
		/// does not matter between the chat box and its message prefab, or between the main menu
		/// and its settings popup.
		/// </summary>
		public static void Register()
		{
			Engine.RegisterScene(Scenes.First, BuildLoader);
			Engine.RegisterScene("b2_mainmenu", BuildMainMenu);
			// The number is how many frame fields BuildComics fills: "comics_start_" with 3 sets
			// frame1, frame2 and frame3 to bundles named comics_start_1 to comics_start_3. It must
			// not exceed the public frame fields of that screen type, or GetField returns null and
			// SetValue throws.
			Engine.RegisterScene("b2_comics_start", () => BuildComics<Braveland.Book2.ComicsScreen1>("comics_start_", 3));
			Engine.RegisterScene("b2_comics_end_1", () => BuildComics<Braveland.Book2.ComicsScreen2>("comics_end1_", 2));
			Engine.RegisterScene("b2_comics_end_2", () => BuildComics<Braveland.Book2.ComicsScreen3>("comics_end2_", 2));

			Scenes.Prefab("Book 2/Prefabs/LoaderMain", BuildLoaderMain);
			Scenes.Prefab("Book 2/Prefabs/Loader", BuildLoaderPrefab);
			Scenes.Prefab("PromptPopup", BuildPromptPopup);
			Scenes.Prefab("AlertPopup", BuildAlertPopup);
			Scenes.Prefab("Book 2/Prefabs/CreditsPopup", BuildCreditsPopup);
			Scenes.Prefab(SettingsPopupPath, BuildSettingsPopup);
			Scenes.Prefab(VolumePopupPath, BuildVolumePopup);
			Scenes.Prefab(ChatPath, BuildChat);
			Scenes.Prefab(ChatMessagePath, BuildChatMessage);
			// The fader's default material (AnimatedFader), black.
			Engine.RegisterResource("RalteNex/Materials/Black", () => new Material());
		}

		// The loader scene and the loading screens

		/// <summary>Builds the preview build's loader scene (Russian only) in place of the book's.</summary>
		public static bool preview;

		/// <summary>
		/// LocalizationConfiguration is added in both cases; in preview mode the early return means
		/// no LoaderBookScreen is added at all.
		/// </summary>
		static void BuildLoader()
		{
			var root = new GameObject("Loader");
			root.AddComponent<LocalizationConfiguration>();
			if (preview) {
				root.AddComponent<Braveland.Book2.LoaderPreviewScreen>();
				return;
			}
			var screen = root.AddComponent<Braveland.Book2.LoaderBookScreen>();
			// The same two languages that BuildLanguages offers in the menu's picker.
			screen.allowedLanguages = new[] { SystemLanguage.English, SystemLanguage.Russian };
		}

		/// <summary>Book 2/Prefabs/LoaderMain: the boot picture with its own camera, over every scene.</summary>
		static GameObject BuildLoaderMain()
		{
			// The camera object is the prefab's root, so the background, the text and the opacity
			// controller all hang off the loader camera's object.
			var go = LoaderCamera("LoaderMain");
			var main = go.AddComponent<Braveland.Book2.LoaderMain>();
			var picture = Scenes.Make("Background", go.transform, 0f, 0f, 10f);
			main.background = picture.AddComponent<PPBackgroundArea>();
			main.background.size = new Vector2(1364f, 768f);
			Scenes.Text("Loading", go.transform, "Loading...", 0f, -300f, 5f);
			var controller = go.AddComponent<PPOpacityController>();
			main.opacityController = controller;
			Scenes.Link(go.transform, controller);
			return go;
		}

		/// <summary>Book 2/Prefabs/Loader: the loading screen between scenes, with its own camera.</summary>
		static GameObject BuildLoaderPrefab()
		{
			var go = LoaderCamera("Loader");
			var loader = go.AddComponent<Loader>();
			var controller = go.AddComponent<PPOpacityController>();
			loader.opacityController = controller;
			Scenes.Sprite("LoadingScreen", go.transform, "loading_back", 0f, 0f, 10f);
			Scenes.Text("Loading", go.transform, "Loading...", 0f, -300f, 5f);
			Scenes.Link(go.transform, controller);
			return go;
		}

		/// <summary>
		/// Shared by both loading screens: a camera that draws only LoaderLayer, on an object
		/// placed on that layer itself.
		/// </summary>
		static GameObject LoaderCamera(string name)
		{
			// 1 << 30 is a mask with only bit 30 set, so this camera ignores every other layer,
			// and the scenes' cameras (MakeCamera called without a mask) are left to draw the
			// rest.
			var go = Scenes.MakeCamera(name, cullingMask: 1 << LoaderLayer, depth: LoaderCameraDepth).gameObject;
			go.layer = LoaderLayer;
			return go;
		}

		// The main menu

		static void BuildMainMenu()
		{
			Scenes.MakeCamera("MainCamera");
			// Only the sprites listed here get a size in the bundle; buttons such as
			// button_settings pass their own width and height to SpriteButton instead.
			var art = Bundle("MainMenu",
				("logo", 640f, 300f), ("buttons_back", 320f, 330f), ("button", 260f, 70f), ("slot", 420f, 110f),
				("popup_back", 600f, 420f));

			var go = new GameObject("MainMenu");
			var menu = go.AddComponent<Braveland.Book2.MainMenuScreen>();

			var background = Scenes.Make("Background", go.transform, 0f, 0f, 100f).AddComponent<PPBackgroundArea>();
			background.size = new Vector2(1364f, 768f);
			// The background area is kept on the menu but switched off, so the castle under
			// BackgroundItems sits on a plain backdrop.
			background.enabled = false;
			menu.background = background;
			menu.backgroundItems = Scenes.Make("BackgroundItems", go.transform, 0f, 0f, 90f).transform;
			Scenes.Sprite("Castle", menu.backgroundItems, "castle", -300f, -150f);

			// All three panels are built inactive (see BuildPanel); only the trial panel gets a
			// Buy button, so its buttons are spaced over four rows instead of three.
			menu.startBig = BuildPanel("StartBig", go.transform, art, credits: true, purchase: false);
			menu.startSmall = BuildPanel("StartSmall", go.transform, art, credits: true, purchase: false);
			menu.startSmallTrial = BuildPanel("StartSmallTrial", go.transform, art, credits: true, purchase: true);

			// Top-level controls take MenuZ explicitly; the social buttons below omit it because
			// they inherit the depth of their SocialNetworks parent.
			menu.settingsButton = Scenes.SpriteButton("Settings", go.transform, 460f, 330f, "button_settings", 80f, 80f, art, MenuZ);
			var social = Scenes.Make("SocialNetworks", go.transform, -370f, -330f, MenuZ);
			menu.socialNetworksOpacity = social.AddComponent<PPOpacityController>();
			menu.facebookButton = Scenes.SpriteButton("Facebook", social.transform, -90f, 0f, "button_facebook", 80f, 80f, art);
			menu.twitterButton = Scenes.SpriteButton("Twitter", social.transform, 0f, 0f, "button_twitter", 80f, 80f, art);
			menu.vkButton = Scenes.SpriteButton("VK", social.transform, 90f, 0f, "button_vk", 80f, 80f, art);
			// The VK button gets its own opacity controller as well as the group's, so it can be
			// faded apart from Facebook and Twitter.
			menu.vkButtonOpacity = menu.vkButton.gameObject.AddComponent<PPOpacityController>();
			menu.socialButton = Scenes.SpriteButton("SignIn", go.transform, 460f, -330f, "button_games", 80f, 80f, art, MenuZ);

			menu.languageButton = Scenes.SpriteButton("Language", go.transform, 370f, 330f, "button_language", 80f, 80f, art, MenuZ);
			// A null sprite name leaves the icon blank here, and z -1 puts it just in front of its
			// button.
			menu.languageIcon = Scenes.Sprite("LanguageIcon", menu.languageButton.transform, null, 0f, 0f, -1f);
			menu.languageText = Scenes.Make("LanguageName", menu.languageButton.transform, 0f, -55f).AddComponent<TextMesh>();

			var promo = Scenes.SpriteButton("CrossPromo", go.transform, 460f, 230f, "button_promo", 80f, 80f, art, MenuZ);
			menu.crossPromoButton = promo;
			menu.crossPromoTransform = promo.transform;
			// Pulse builds sprite names from these, "promo_newsnormal" and "promo_newsmail"; only
			// the normal marker starts with its pulse running.
			menu.crossPromoNewsNormal = Pulse("NewsNormal", promo.transform, true);
			menu.crossPromoNewsMail = Pulse("NewsMail", promo.transform, false);

			menu.slots = BuildSlots(go.transform, art);
			menu.difficulties = BuildDifficulties(go.transform, art);
			menu.languages = BuildLanguages(go.transform, art);
			BuildBookAd(go.transform, art);

			// Relies on the builder that Register maps to SettingsPopupPath; the cast and
			// GetComponent run on whatever Resources.Load returns for it.
			menu.settingsPopup = ((GameObject)Resources.Load(SettingsPopupPath)).GetComponent<MainMenuSettingsPopup>();

			Scenes.Link(go.transform, null);
		}

		/// <summary>A start panel (inactive until the menu picks it): logo, then the buttons on their plate.</summary>
		static MainMenuPanel BuildPanel(string name, Transform parent, PPSpriteBundle art, bool credits, bool purchase)
		{
			// Each panel sits at MenuZ, which the class keeps behind the popups at z 10.
			var go = Scenes.Make(name, parent, 0f, 0f, MenuZ);
			var panel = go.AddComponent<MainMenuPanel>();
			panel.opacityController = go.AddComponent<PPOpacityController>();
			panel.logo = Scenes.Sprite("Logo", go.transform, "logo", 0f, 200f);
			panel.logo.spriteBundle = art;

			var plate = Scenes.Sprite("Buttons", go.transform, "buttons_back", 0f, -160f);
			plate.spriteBundle = art;
			plate.gameObject.AddComponent<PPAnchor>();
			// Rows step down 75 from 110: for the trial panel Start is at 110, Buy 35, Credits -40
			// and Exit -115; without Buy, Exit moves up to -40.
			float y = 110f;
			panel.startButton = LabelButton("Start", plate.transform, 0f, y, "MainMenu.Start", art);
			if (purchase) {
				y -= 75f;
				panel.purchaseButton = LabelButton("Buy", plate.transform, 0f, y, "MainMenu.Buy", art);
			}
			if (credits) {
				y -= 75f;
				panel.creditsButton = LabelButton("Credits", plate.transform, 0f, y, "MainMenu.Credits", art);
			}
			y -= 75f;
			panel.exitButton = LabelButton("Exit", plate.transform, 0f, y, "MainMenu.Exit", art);
			// Deactivated last, after every child and reference has been wired.
			go.SetActive(false);
			return panel;
		}

		/// <summary>The three save slots and the back button (hidden until Start is tapped with a save somewhere).</summary>
		static MainMenuSlots BuildSlots(Transform parent, PPSpriteBundle art)
		{
			var go = Scenes.Make("Slots", parent, 0f, 0f, 30f);
			var slots = go.AddComponent<MainMenuSlots>();
			slots.opacityController = go.AddComponent<PPOpacityController>();
			// Fully transparent as well as inactive, so showing it later starts from an invisible
			// state.
			slots.opacityController.opacity = 0f;
			Scenes.Text("Title", go.transform, L("MainMenu.ChooseSlot"), 0f, 250f);
			// One MainMenuSlot per save slot of the game, whatever SlotCount is.
			slots.slots = new MainMenuSlot[Braveland.GameData.Save.SlotCount];
			for (int i = 0; i < slots.slots.Length; ++i) {
				// Slots step down 130 from y 140, giving 140, 10 and -120 for indices 0, 1 and 2.
				var sprite = Scenes.Sprite("Slot" + (i + 1), go.transform, "slot", -40f, 140f - 130f * i);
				sprite.spriteBundle = art;
				var slotObject = sprite.gameObject;
				var slot = slots.slots[i] = slotObject.AddComponent<MainMenuSlot>();
				slot.index = i;
				slot.button = slotObject.AddComponent<PPSpriteButton>();
				// Points the slot's button at its MainMenuSlot; the delete button below gets the
				// same reference.
				slot.button.ComponentReference = slot;
				slot.newGame = Scenes.Text("NewGame", slotObject.transform, L("MainMenu.NewGame"), 0f, 0f, -1f);
				// The level and gold details sit under one hidden controller, so a slot starts out
				// showing only the NewGame text.
				var shown = Scenes.Make("Continue", slotObject.transform, 0f, 0f, -1f);
				slot.continueGame = shown.AddComponent<PPOpacityController>();
				slot.continueGame.opacity = 0f;
				Scenes.Text("LevelLabel", shown.transform, L("MainMenu.Level"), -120f, 20f);
				slot.level = Scenes.Text("Level", shown.transform, "", -40f, 20f);
				Scenes.Text("GoldLabel", shown.transform, L("MainMenu.Gold"), -120f, -20f);
				slot.gold = Scenes.Text("Gold", shown.transform, "", -40f, -20f);
				slot.deleteButton = Scenes.SpriteButton("Delete", slotObject.transform, 270f, 0f, "button_delete", 90f, 90f, art);
				slot.deleteButton.ComponentReference = slot;
				slot.deleteButton.DisabledState = "button_delete_disabled";
				// Every delete button starts disabled, showing its disabled sprite.
				slot.deleteButton.IsEnabled = false;
			}
			slots.backButton = LabelButton("Back", go.transform, 0f, -300f, "MainMenu.Back", art);
			go.SetActive(false);
			return slots;
		}

		/// <summary>The difficulty buttons (Index 0-2) and back (Index -1).</summary>
		static MainMenuDifficulties BuildDifficulties(Transform parent, PPSpriteBundle art)
		{
			var go = Scenes.Make("Difficulties", parent, 0f, 0f, 25f);
			var difficulties = go.AddComponent<MainMenuDifficulties>();
			difficulties.opacityController = go.AddComponent<PPOpacityController>();
			difficulties.opacityController.opacity = 0f;
			Scenes.Text("Title", go.transform, L("MainMenu.ChooseDifficulty"), 0f, 250f);
			var easy = LabelButton("Easy", go.transform, 0f, 140f, "MainMenu.Easy", art);
			var normal = LabelButton("Normal", go.transform, 0f, 40f, "MainMenu.Normal", art);
			var hard = LabelButton("Hard", go.transform, 0f, -60f, "MainMenu.Hard", art);
			var back = LabelButton("Back", go.transform, 0f, -300f, "MainMenu.Back", art);
			// Index 0 to 2 picks the difficulty and -1 marks back, matching the order of the
			// buttons array.
			easy.Index = 0;
			normal.Index = 1;
			hard.Index = 2;
			back.Index = -1;
			difficulties.buttons = new[] { easy, normal, hard, back };
			difficulties.hardButton = hard;
			// Finds the label that LabelButton put under the Hard button; the icon added next is a
			// sprite.
			difficulties.hardText = hard.GetComponentInChildren<PPTextMesh>();
			difficulties.hardIcon = Scenes.Sprite("Icon", hard.transform, "icon_hard", -100f, 0f, -1f);
			go.SetActive(false);
			return difficulties;
		}

		/// <summary>The language picker: a button for each offered language, its Tag the locale code.</summary>
		static MainMenuLanguages BuildLanguages(Transform parent, PPSpriteBundle art)
		{
			var go = Scenes.Make("Languages", parent, 0f, 0f, 20f);
			var languages = go.AddComponent<MainMenuLanguages>();
			languages.opacityController = go.AddComponent<PPOpacityController>();
			languages.opacityController.opacity = 0f;
			Scenes.Sprite("Window", go.transform, "popup_back", 0f, 0f, 1f).spriteBundle = art;
			var list = new List<PPSpriteButton>();
			float y = 80f;
			// The locale code serves both as the button's sprite name and as its Tag, so a tap
			// carries the code; y steps from 80 to -20.
			foreach (var language in new[] { SystemLanguage.English, SystemLanguage.Russian }) {
				string code = Localization.GetLocaleCode(language);
				var button = Scenes.SpriteButton(language.ToString(), go.transform, 0f, y, code, 260f, 70f, art);
				button.Tag = code;
				Scenes.Text("Label", button.transform, Localization.GetLocaleName(language), 40f, 0f, -1f);
				list.Add(button);
				y -= 100f;
			}
			languages.buttons = list.ToArray();
			languages.select = Scenes.Sprite("Select", go.transform, "language_select", 0f, 0f, 0f);
			// The selection marker is hidden until a language is chosen.
			languages.select.opacity = 0f;
			languages.close = Scenes.SpriteButton("Close", go.transform, 260f, 170f, "button_close", 70f, 70f, art);
			go.SetActive(false);
			return languages;
		}

		/// <summary>The other book's advert: a popping bubble or a quiet cloud, each a button.</summary>
		static void BuildBookAd(Transform parent, PPSpriteBundle art)
		{
			var go = Scenes.Make("BookAd", parent, -380f, 200f, MenuZ);
			var ad = go.AddComponent<MainMenuBookAd>();
			ad.bubble = Scenes.SpriteButton("BookAdBubble", go.transform, 0f, 0f, "book_ad_bubble", 160f, 120f, art).gameObject;
			// Only the bubble gets an Animator; the cloud at the same spot stays still.
			ad.bubble.AddComponent<Animator>();
			ad.cloud = Scenes.SpriteButton("BookAdCloud", go.transform, 0f, 0f, "book_ad_cloud", 160f, 120f, art).gameObject;
		}

		/// <summary>
		/// Sets the pulse to run between opacities 0.5 and 1 with a period of 1; enabled decides
		/// whether it starts running.
		/// </summary>
		static OpacityPulse Pulse(string name, Transform parent, bool enabled)
		{
			var sprite = Scenes.Sprite(name, parent, "promo_" + name.ToLowerInvariant(), 0f, 0f, -1f);
			var pulse = sprite.gameObject.AddComponent<OpacityPulse>();
			pulse.opaque = sprite;
			pulse.startValue = 0.5f;
			pulse.stopValue = 1f;
			pulse.period = 1f;
			pulse.enabled = enabled;
			return pulse;
		}

		// The comics

		static void BuildComics<T>(string framePrefix, int frames) where T : ComicsScreen
		{
			Scenes.MakeCamera("MainCamera");
			var go = new GameObject("Comics");
			var screen = go.AddComponent<T>();
			// Every comics scene shares the one ChatComics prefab that BuildChat makes.
			screen.chatPrototype = ((GameObject)Resources.Load(ChatPath)).GetComponent<ChatComics>();
			for (int i = 1; i <= frames; ++i) {
				// Type.GetField with only a name looks up public fields, so the frames must be
				// public fields named frame1, frame2 and so on.
				var field = typeof(T).GetField("frame" + i);
				var texture = new PPTextureBundle();
				texture.name = framePrefix + i;
				field.SetValue(screen, texture);
			}
		}

		/// <summary>The comics' caption box: a tap finishes the typing, the next tap goes on.</summary>
		static GameObject BuildChat()
		{
			var go = new GameObject("ChatComics");
			go.layer = UILayer;
			// A full-screen touch area on the root, so a tap anywhere reaches the caption box.
			go.AddComponent<TouchLayerArea>().FullScreen = true;
			var controller = go.AddComponent<PPOpacityController>();
			var chat = go.AddComponent<ChatComics>();
			chat.opacityController = controller;
			chat.startOffset = -280f;
			chat.typeSpeed = 40f;
			chat.background = Scenes.Sprite("Background", go.transform, "comics_caption", 0f, 0f, 2f);
			// Each message comes from the ChatComicsMessage prefab, built by BuildChatMessage.
			chat.chatMessagePrototype = ((GameObject)Resources.Load(ChatMessagePath)).GetComponent<ChatMessageEmpty>();
			Scenes.Link(go.transform, controller);
			return go;
		}

		static GameObject BuildChatMessage()
		{
			var go = new GameObject("ChatMessage");
			go.layer = UILayer;
			var controller = go.AddComponent<PPOpacityController>();
			var message = go.AddComponent<ChatMessageEmpty>();
			message.opacityController = controller;
			// The line length at which ChatMessageEmpty wraps its text.
			message.wrapLength = 60;
			var text = Scenes.Text("Text", go.transform, "", 0f, 0f, -1f);
			message.text = text.textMesh;
			// The fast-forward sprite sits near the right edge of the message, in front of it at z
			// -1.
			message.fastForward = Scenes.Sprite("FastForward", go.transform, "fast_forward", 440f, -50f, -1f);
			Scenes.Link(go.transform, controller);
			return go;
		}

		// Popups

		static GameObject BuildPromptPopup()
		{
			var go = Scenes.PopupObject("PromptPopup");
			var popup = go.AddComponent<PromptPopup>();
			var message = Scenes.Text("Message", go.transform, "", 0f, 60f, -1f);
			// Fields are set by their name strings, so these must match the private field names of
			// PromptPopup exactly.
			Scenes.SetField(popup, "_messageLabel", message.textMesh);
			// A null bundle here, unlike the main menu's buttons, so popup buttons get no sizes
			// from a bundle.
			Scenes.SetField(popup, "_yesButton", LabelButton("Yes", go.transform, -120f, -110f, "Popups.Yes", null));
			Scenes.SetField(popup, "_noButton", LabelButton("No", go.transform, 120f, -110f, "Popups.No", null));
			return Scenes.FinishPopup(go);
		}

		static GameObject BuildAlertPopup()
		{
			var go = Scenes.PopupObject("AlertPopup");
			var popup = go.AddComponent<AlertPopup>();
			var message = Scenes.Text("Message", go.transform, "", 0f, 60f, -1f);
			Scenes.SetField(popup, "_messageLabel", message.textMesh);
			Scenes.SetField(popup, "_okButton", LabelButton("OK", go.transform, 0f, -110f, "Popups.OK", null));
			return Scenes.FinishPopup(go);
		}

		/// <summary>Book 2/Prefabs/CreditsPopup: the team, and the testers' names taking turns.</summary>
		static GameObject BuildCreditsPopup()
		{
			var go = Scenes.PopupObject("CreditsPopup");
			var popup = go.AddComponent<Braveland.Book2.CreditsPopup>();
			Scenes.Text("Title", go.transform, L("Credits.Title"), 0f, 160f, -1f);
			Scenes.Text("Team", go.transform, L("Credits.Team"), 0f, 60f, -1f);
			Scenes.Text("QATitle", go.transform, L("Credits.QA"), 0f, -30f, -1f);
			var qa = Scenes.Make("QA", go.transform, 0f, -70f, -1f);
			// The names are placeholders; the popup shows one at a time.
			Scenes.Text("Tester1", qa.transform, "Tester One");
			Scenes.Text("Tester2", qa.transform, "Tester Two");
			Scenes.Text("Tester3", qa.transform, "Tester Three");
			Scenes.SetField(popup, "_qaContainer", qa.transform);
			Scenes.SetField(popup, "_closeButton", Scenes.SpriteButton("Close", go.transform, 260f, 170f, "button_close", 70f, 70f));
			// The testers' names get their own controllers from the popup (one shows at a time).
			return Scenes.FinishPopup(go, qa.transform);
		}

		/// <summary>The main menu's settings: volume, the Google Play Games settings and the credits.</summary>
		static GameObject BuildSettingsPopup()
		{
			var go = Scenes.PopupObject("MainMenuSettingsPopup");
			var popup = go.AddComponent<MainMenuSettingsPopup>();
			Scenes.Text("Title", go.transform, L("Settings.Title"), 0f, 160f, -1f);
			Scenes.SetField(popup, "_volumeButton", LabelButton("Volume", go.transform, 0f, 70f, "Settings.Volume", null));
			var games = LabelButton("GooglePlay", go.transform, 0f, -20f, "Settings.SignIn", null);
			// The Google Play sign-in button is built but switched off.
			games.IsEnabled = false;
			Scenes.SetField(popup, "_difficultyButton", games);
			Scenes.SetField(popup, "_creditsButton", LabelButton("Credits", go.transform, 0f, -110f, "Settings.Credits", null));
			Scenes.SetField(popup, "_closeButton", Scenes.SpriteButton("Close", go.transform, 260f, 170f, "button_close", 70f, 70f));
			// Relies on the builder registered under VolumePopupPath.
			Scenes.SetField(popup, "_volumePopup", ((GameObject)Resources.Load(VolumePopupPath)).GetComponent<SettingsVolumePopup>());
			return Scenes.FinishPopup(go);
		}

		/// <summary>Music and sound switches, each with the mark shown while it is on.</summary>
		static GameObject BuildVolumePopup()
		{
			var go = Scenes.PopupObject("SettingsVolumePopup");
			var popup = go.AddComponent<SettingsVolumePopup>();
			Scenes.Text("Title", go.transform, L("Settings.Volume"), 0f, 160f, -1f);
			popup.musicButton = LabelButton("Music", go.transform, 0f, 50f, "Settings.Music", null);
			// Each mark is a child of its switch, 160 to the right of the label.
			popup.musicOnMark = Mark("MusicOn", popup.musicButton.transform);
			popup.soundButton = LabelButton("Sound", go.transform, 0f, -50f, "Settings.Sound", null);
			popup.soundOnMark = Mark("SoundOn", popup.soundButton.transform);
			popup.closeButton = Scenes.SpriteButton("Close", go.transform, 260f, 170f, "button_close", 70f, 70f);
			return Scenes.FinishPopup(go);
		}

		static PPOpacityController Mark(string name, Transform button)
		{
			// Returns the mark's opacity controller rather than the sprite, since the popup only
			// needs to show or hide it.
			var sprite = Scenes.Sprite(name, button, "mark_on", 160f, 0f, -1f);
			return sprite.gameObject.AddComponent<PPOpacityController>();
		}

		// Helpers

		static string L(string key)
		{
			// Looked up when the object is built; the text gets this string, not the key.
			return Localization.GetMessage(key);
		}

		/// <summary>Blank art: a bundle that knows the size of each named sprite.</summary>
		static PPSpriteBundle Bundle(string name, params (string sprite, float width, float height)[] sprites)
		{
			// Each entry is added with the arguments 1, 0f and false, then sized: ("logo", 640,
			// 300) gives a logo entry of 640 by 300.
			var bundle = new PPSpriteBundle();
			bundle.name = name;
			foreach (var s in sprites) {
				bundle.Add(s.sprite, 1, 0f, false).size = new Vector2(s.width, s.height);
			}
			return bundle;
		}

		/// <summary>A wide button with a localized label.</summary>
		static PPSpriteButton LabelButton(string name, Transform parent, float x, float y, string key, PPSpriteBundle art)
		{
			// Every label button uses the "button" sprite at 260 by 70, the same size the main
			// menu's bundle gives that sprite.
			var button = Scenes.SpriteButton(name, parent, x, y, "button", 260f, 70f, art);
			// The label sits at z -1, in front of its button.
			Scenes.Text("Label", button.transform, L(key), 0f, 0f, -1f);
			return button;
		}
	}
}
