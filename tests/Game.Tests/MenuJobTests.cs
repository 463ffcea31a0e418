/*
 * End-to-end tests that boot the game, drive it only through typed commands passed to GameRun.Do,
 * and check the text dump from GameRun.Screen, the loaded level name and the files in the data
 * folder. Each test calls StartProgram and then ToMenu, because every menu tap needs the main menu
 * loaded. Tests that need an existing save create one with NewGame and then call RestartProgram,
 * which keeps the data folder and PlayerPrefs, so the save files and settings carry over into the
 * second run. The engine's world is static and shared, so a test that changes the culture or the
 * locale puts it back in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using Braveland.GameData;
using RalteNex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The boot, the main menu and the comics, and the round trip of a new game's save, driven from
	/// the program's start with typed commands.
	/// </summary>
	public class MenuJobTests
	{
		/// <summary>
		/// Read from the environment on every access instead of cached, so it always returns
		/// whatever RestartProgram wrote back.
		/// </summary>
		static string DataDir {
			get { return Environment.GetEnvironmentVariable("GAME_DATA_DIR"); }
		}

		/// <summary>GameRun.Start, and the save cached by an earlier test in this process dropped (a new program has none).</summary>
		static void StartProgram()
		{
			GameRun.Start();
			Save.Reload();
		}

		/// <summary>Ends the program and starts it again on the same data folder (the preview build's start if asked).</summary>
		static void RestartProgram(bool preview = false)
		{
			// Captured before Engine.Reset and set again before the new start, so the restarted
			// program and SlotFile use the same folder.
			var dir = DataDir;
			// Flushed before the reset, so choices stored in PlayerPrefs survive into the next
			// run, such as music volume and locale.
			PlayerPrefs.Save();
			Engine.Reset();
			// Drops the cached save, so the new run reads the slots again from the data folder.
			Save.Reload();
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
			Host.Program.Start(preview);
		}

		/// <summary>
		/// Two seconds of game time is enough for the loader to hand over to the menu scene; the
		/// assert stops a test early if that fails.
		/// </summary>
		static void ToMenu()
		{
			GameRun.Do("wait 2");
			Assert.Equal("b2_mainmenu", Application.loadedLevelName);
		}

		static T Find<T>() where T : UnityEngine.Object
		{
			return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
		}

		static bool Shows(string path)
		{
			// A plain substring match, so any part of a screen line counts, e.g. "Loading" matches
			// "LoaderMain(Clone)/Loading".
			return GameRun.Screen().Contains(path);
		}

		static string SlotFile(int slot)
		{
			// The index is zero-based while the menu's slot names start at 1: Slot1 is 0, written
			// as "0-Save1.dat", and Slot2 is 1.
			return Path.Combine(DataDir, slot + "-Save1.dat");
		}

		/// <summary>Starts a new game from the menu: Start, then (with a save somewhere) a slot, then the difficulty.</summary>
		static void NewGame(string difficulty, string slot = null)
		{
			GameRun.Do("tap Start", "wait 0.5");
			// Leave slot null when no save exists yet; the tests pass a slot only after an earlier
			// run has saved one.
			if (slot != null) {
				GameRun.Do("tap " + slot, "wait 0.5");
			}
			GameRun.Do("tap " + difficulty, "wait 0.5");
		}

		[Fact]
		public void Boot_PicksBook2_OffersTheAllowedLanguages_AndLoadsTheMainMenu()
		{
			StartProgram();
			Assert.Equal("loader", Application.loadedLevelName);
			Assert.Contains("LoaderMain(Clone)/Loading", GameRun.Screen());

			ToMenu();

			Assert.Equal(ProductsManager.Book2, ProductsManager.CurrentProductId);
			Assert.Equal(SystemLanguage.English, Localization.currentLocale);
			Assert.True(SaveManager.current.storeEnabled);
			// The boot screen is hidden and gone once the menu is ready.
			Assert.Null(Find<LoaderMain>());
			// Checks the screen dump as well as the object, so a leftover label would also fail.
			Assert.False(Shows("Loading"));
		}

		[Fact]
		public void Boot_ThePreviewStartKeepsRussianOnly_AndAppliesTheSavedVolume()
		{
			StartProgram();
			ToMenu();
			// Music is switched off in the first run, so the preview restart can show that the
			// volume was read back from PlayerPrefs.
			GameRun.Do("tap Settings", "wait 1", "tap Volume", "wait 1", "tap Music", "wait 0.5", "tap Close", "wait 1");

			RestartProgram(preview: true);
			ToMenu();
			Assert.Equal(SystemLanguage.Russian, Localization.currentLocale);
			Assert.Contains("LanguageName (370, 275) text \"Русский\"", GameRun.Screen());
			Assert.Equal(0f, PPSoundManager.current.musicVolume);
		}

		[Fact]
		public void MainMenu_ShowsTheTrialPanel_MusicAndLanguage()
		{
			StartProgram();
			ToMenu();

			var screen = GameRun.Screen();
			Assert.Contains("StartSmallTrial/Buttons/Start/Label (0, -50) text \"Start\"", screen);
			Assert.Contains("StartSmallTrial/Buttons/Buy", screen);
			Assert.DoesNotContain("MainMenu/StartSmall/", screen);
			Assert.Contains("LanguageName (370, 275) text \"English\"", screen);
			Assert.Equal("Music/Theme2", PPSoundManager.current.music);
			// VK is for Russian only; no promotion server, so no cross-promo button.
			Assert.DoesNotContain("sprite button_vk", screen);
			Assert.DoesNotContain("CrossPromo", screen);
			// Before the game is completed the other book's advert is the quiet cloud.
			Assert.Contains("BookAdCloud", screen);
			Assert.DoesNotContain("BookAdBubble", screen);
		}

		[Fact]
		public void NewGame_FirstSlotWithADifficulty_SavesIt_AndPlaysTheIntroComics()
		{
			StartProgram();
			ToMenu();

			GameRun.Do("tap Start", "wait 0.5");
			Assert.Contains("Difficulties/Hard/Label (0, -60) text \"Hard\"", GameRun.Screen());
			GameRun.Do("tap Hard", "wait 1");

			Assert.Equal("b2_comics_start", Application.loadedLevelName);
			Assert.Equal(0, SaveManager.current.currentSlot);
			// Hard is stored as difficulty 2; Normal is 1, as the later tests show.
			Assert.Equal(2, Save.Current.Progress.difficulty);
			Assert.True(File.Exists(SlotFile(0)));
			// Checks the stored slot as well as the in-memory Save.Current.
			Assert.Equal(2, Save.PeekSaveAtSlot(0).Progress.difficulty);
		}

		// With a save in another slot, the new game asks about the tutorial

		[Fact]
		public void NewGame_InAnotherSlot_AsksAboutTheTutorial_AndNoTurnsItOff()
		{
			StartProgram();
			ToMenu();
			NewGame("Easy");
			// Lets the new game settle before the program is ended, as the other tests do after
			// NewGame.
			GameRun.Do("wait 1");
			RestartProgram();
			ToMenu();

			// Slot2 is slot index 1, so the first save in index 0 is left alone.
			NewGame("Normal", "Slot2");
			Assert.Contains("PromptPopup(Clone)/Message (0, 60) text \"Play the tutorial first?\"", GameRun.Screen());
			GameRun.Do("tap No", "wait 1");

			Assert.Equal("b2_comics_start", Application.loadedLevelName);
			Assert.Equal(1, SaveManager.current.currentSlot);
			var save = Save.PeekSaveAtSlot(1);
			Assert.True(save.Progress.disableTutorial);
			Assert.Equal(1, save.Progress.difficulty);
			// Answering No changes only the new slot; the first save keeps its tutorial.
			Assert.False(Save.PeekSaveAtSlot(0).Progress.disableTutorial);
		}

		[Fact]
		public void Continue_AfterARestart_TheSlotShowsTheSave_AndLoadsTheWorldMap()
		{
			StartProgram();
			ToMenu();
			// Saved under a culture whose time separator is a dot, the slot must still read back.
			var culture = CultureInfo.CurrentCulture;
			// The culture is restored in finally, so a failing assert cannot leave later tests
			// running under fi-FI.
			try {
				CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
				NewGame("Normal");
				GameRun.Do("wait 1");
			} finally {
				CultureInfo.CurrentCulture = culture;
			}
			Assert.True(File.Exists(SlotFile(0)));

			RestartProgram();
			ToMenu();
			GameRun.Do("tap Start", "wait 0.5");
			var screen = GameRun.Screen();
			// The first slot now offers Continue and shows level "1", while the second slot is
			// still empty.
			Assert.Contains("Slots/Slot1/Continue/Level (-80, 160) text \"1\"", screen);
			Assert.Contains("Slots/Slot1/Delete (230, 140) sprite button_delete, button", screen);
			Assert.Contains("Slots/Slot2/NewGame", screen);

			// Tapping a filled slot continues that save and skips the difficulty choice.
			GameRun.Do("tap Slot1", "wait 2");

			Assert.Equal("b2_worldmap", Application.loadedLevelName);
			Assert.Equal(1, Save.Current.Progress.difficulty);
		}

		[Fact]
		public void DeleteSlot_YesRemovesTheSaveFile_AndEmptiesTheSlot()
		{
			StartProgram();
			ToMenu();
			NewGame("Easy");
			GameRun.Do("wait 1");
			RestartProgram();
			ToMenu();

			GameRun.Do("tap Start", "wait 0.5", "tap Slot1/Delete", "wait 1");
			Assert.Contains("text \"Delete this saved game?\"", GameRun.Screen());
			GameRun.Do("tap Yes", "wait 1");

			Assert.False(File.Exists(SlotFile(0)));
			Assert.Null(Save.PeekSaveAtSlot(0));
			var screen = GameRun.Screen();
			Assert.Contains("Slots/Slot1/NewGame", screen);
			// An emptied slot's Delete button stays on screen but disabled.
			Assert.Contains("Slots/Slot1/Delete (230, 140) sprite button_delete_disabled, button (disabled)", screen);
			Assert.DoesNotContain("PromptPopup", screen);
		}

		// The intro

		[Fact]
		public void IntroComics_TapsThroughThreeFrames_ThenTheWorldMap()
		{
			StartProgram();
			ToMenu();
			NewGame("Normal");
			GameRun.Do("wait 2");
			Assert.Equal("b2_comics_start", Application.loadedLevelName);
			Assert.Contains("ChatMessage(Clone)/Text (0, -280) text \"Comics2.Start.1\"", GameRun.Screen());

			// Each tap moves on one frame; three taps in all pass the three frames and leave the
			// scene.
			GameRun.Do("touch 0 0", "wait 3");
			Assert.Contains("text \"Comics2.Start.2\"", GameRun.Screen());
			GameRun.Do("touch 0 0", "wait 3", "touch 0 0", "wait 1");

			Assert.Equal("b2_worldmap", Application.loadedLevelName);
		}

		// An ending

		[Fact]
		public void EndingComics_ReturnsToTheMenu_WithTheOtherBooksBubble()
		{
			StartProgram();
			ToMenu();
			// The ending is loaded directly instead of played to; the level name gets the "b2_"
			// prefix, "comics_end_2" to "b2_comics_end_2".
			ProductsManager.LoadLevel("comics_end_2");
			GameRun.Do("wait 2");
			Assert.Equal("b2_comics_end_2", Application.loadedLevelName);
			Assert.Equal("Music/Theme2", PPSoundManager.current.music);

			// A tap while a line is typed shows it whole; the next one goes on.
			for (int i = 0; i < 12 && Application.loadedLevelName == "b2_comics_end_2"; ++i) {
				GameRun.Do("touch 0 0", "wait 1.5");
			}

			Assert.Equal("b2_mainmenu", Application.loadedLevelName);
			Assert.False(MainMenuBookAd.show);
			var screen = GameRun.Screen();
			Assert.Contains("BookAdBubble", screen);
			Assert.DoesNotContain("BookAdCloud", screen);
			Assert.Equal("Start", Find<MainMenuBookAd>().bubble.GetComponent<Animator>().currentState);
		}

		[Fact]
		public void Language_Russian_ReloadsTheMenuInRussian_AndIsKeptForTheNextRun()
		{
			StartProgram();
			// The locale is persisted as "ru", so finally sets it back to English for the tests
			// that expect English.
			try {
				ToMenu();
				GameRun.Do("tap Language", "wait 0.5", "tap Russian", "wait 2");

				Assert.Equal("b2_mainmenu", Application.loadedLevelName);
				Assert.Equal(SystemLanguage.Russian, Localization.currentLocale);
				var screen = GameRun.Screen();
				Assert.Contains("Start/Label (0, -50) text \"Начать\"", screen);
				Assert.Contains("LanguageName (370, 275) text \"Русский\"", screen);
				Assert.Contains("sprite button_vk", screen);
				// The locale is stored under this key as a short code, which is how the next run
				// keeps Russian.
				Assert.Equal("ru", PlayerPrefs.GetString("RalteNex.Localization.Locale"));
			} finally {
				Localization.currentLocale = SystemLanguage.English;
			}
		}

		[Fact]
		public void Settings_VolumeSwitchesTheMusicOff_AndTheChoiceIsKept()
		{
			StartProgram();
			ToMenu();
			GameRun.Do("tap Settings", "wait 1", "tap Volume", "wait 1");
			Assert.Contains("SettingsVolumePopup(Clone)/Music/MusicOn", GameRun.Screen());
			Assert.DoesNotContain("MainMenuSettingsPopup", GameRun.Screen());

			GameRun.Do("tap Music", "wait 0.5");

			Assert.Equal(0f, PPSoundManager.current.musicVolume);
			// Only music is switched off; the sound volume stays at 1.
			Assert.Equal(1f, PPSoundManager.current.soundVolume);
			Assert.DoesNotContain("MusicOn", GameRun.Screen());
			GameRun.Do("tap Close", "wait 1");
			Assert.DoesNotContain("SettingsVolumePopup", GameRun.Screen());

			RestartProgram();
			ToMenu();
			Assert.Equal(0f, PPSoundManager.current.musicVolume);
		}

		[Fact]
		public void Credits_FromTheMenuAndFromSettings_RotateTheTesters()
		{
			StartProgram();
			ToMenu();
			GameRun.Do("tap Credits", "wait 1");
			Assert.Contains("CreditsPopup(Clone)/QA/Tester1", GameRun.Screen());
			// After four seconds the QA section has swapped the first tester for the second.
			GameRun.Do("wait 4");
			var screen = GameRun.Screen();
			Assert.Contains("CreditsPopup(Clone)/QA/Tester2", screen);
			Assert.DoesNotContain("Tester1", screen);
			GameRun.Do("tap Close", "wait 1");
			Assert.DoesNotContain("CreditsPopup", GameRun.Screen());

			// Credits opened from Settings replaces the settings popup instead of stacking on it.
			GameRun.Do("tap Settings", "wait 1", "tap Credits", "wait 1");
			screen = GameRun.Screen();
			Assert.Contains("CreditsPopup(Clone)/Title", screen);
			Assert.DoesNotContain("MainMenuSettingsPopup", screen);
		}

		// Rules and branches the menu jobs rest on

		[Fact]
		public void SlotsAndDifficulties_BackButtonsReturnToTheStartPanel()
		{
			StartProgram();
			ToMenu();
			NewGame("Easy");
			GameRun.Do("wait 1");
			RestartProgram();
			ToMenu();

			// An empty slot goes on to the difficulties; their Back returns to the slots.
			GameRun.Do("tap Start", "wait 0.5", "tap Slot3", "wait 0.5");
			// Slot3 is index 2; choosing an empty slot makes it current before any difficulty is
			// picked.
			Assert.Equal(2, SaveManager.current.currentSlot);
			Assert.Contains("Difficulties/Easy (0, 140) sprite button", GameRun.Screen());
			GameRun.Do("tap Back", "wait 0.5");
			Assert.Contains("Slots/Slot1 (-40, 140) sprite slot", GameRun.Screen());
			Assert.DoesNotContain("Difficulties/Easy (0, 140) sprite", GameRun.Screen());

			// The slots' Back shows the start panel again, whose Start works once more.
			GameRun.Do("tap Back", "wait 0.5");
			var screen = GameRun.Screen();
			Assert.Contains("StartSmallTrial/Buttons/Start (0, -50) sprite button", screen);
			Assert.DoesNotContain("Slots/Slot1 (-40, 140) sprite", screen);
			GameRun.Do("tap Start", "wait 0.5");
			Assert.Contains("Slots/Slot1 (-40, 140) sprite slot", GameRun.Screen());
		}

		[Fact]
		public void DeleteSlot_NoKeepsTheSave()
		{
			StartProgram();
			ToMenu();
			NewGame("Easy");
			GameRun.Do("wait 1");
			RestartProgram();
			ToMenu();

			GameRun.Do("tap Start", "wait 0.5", "tap Slot1/Delete", "wait 1", "tap No", "wait 1");

			Assert.True(File.Exists(SlotFile(0)));
			Assert.NotNull(Save.PeekSaveAtSlot(0));
			Assert.Contains("Slots/Slot1/Continue/Level", GameRun.Screen());
			Assert.Equal("b2_mainmenu", Application.loadedLevelName);
		}

		[Fact]
		public void TrialMenu_BuyShowsThatPurchasesAreUnavailable_AndStaysInTrial()
		{
			StartProgram();
			ToMenu();
			GameRun.Do("tap Buy", "wait 1");

			Assert.Contains("AlertPopup(Clone)/Message (0, 60) text \"Purchases are not available.\"", GameRun.Screen());
			GameRun.Do("tap OK", "wait 1");
			Assert.DoesNotContain("AlertPopup", GameRun.Screen());
			// Neither a full nor a temporary unlock is granted after the failed purchase.
			Assert.False(SystemData.Current.IsUnlocked || SystemData.Current.IsTemporaryUnlocked);
			Assert.Contains("StartSmallTrial/Buttons/Buy (0, -125) sprite button, button", GameRun.Screen());
		}

		[Fact]
		public void Language_TappingTheCurrentOneDoesNothing_AndCloseHidesThePicker()
		{
			StartProgram();
			ToMenu();
			GameRun.Do("tap Language", "wait 0.5");
			Assert.Contains("Languages/English (0, 80) sprite en, button (disabled)", GameRun.Screen());
			GameRun.Do("tap English", "wait 1");
			// No Loader is created, so the current language does not reload the menu, unlike the
			// Russian choice.
			Assert.Null(Find<Loader>());
			GameRun.Do("tap Close", "wait 0.5");

			Assert.DoesNotContain("Languages/Russian (0, -20) sprite", GameRun.Screen());
			Assert.Equal(SystemLanguage.English, Localization.currentLocale);
		}

		[Fact]
		public void SocialButtons_OpenTheWebPages_AndExitQuits()
		{
			StartProgram();
			ToMenu();
			var output = new StringWriter();
			var console = Console.Out;
			// Console output is captured because opened URLs show up only as "OpenUrl:" log lines;
			// finally puts the writer back even if a tap throws.
			Console.SetOut(output);
			try {
				GameRun.Do("tap Facebook", "tap Twitter", "tap VK");
			} finally {
				Console.SetOut(console);
			}
			var log = output.ToString();
			Assert.Contains("OpenUrl: https://www.facebook.com/", log);
			Assert.Contains("OpenUrl: https://twitter.com/", log);
			// VK is hidden and takes no taps outside Russian.
			Assert.DoesNotContain("vk.com", log);

			// Exit does not end the process; it only sets Engine.QuitRequested, which the assert
			// reads.
			GameRun.Do("tap Exit");
			Assert.True(Engine.QuitRequested);
		}

		[Fact]
		public void Achievements_ASocialButtonStoresTheSocialAchievement_WithNoSignIn()
		{
			StartProgram();
			ToMenu();
			GameRun.Do("tap Facebook", "wait 0.5");

			// A single social tap sets the achievement's progress to 1, and it is written to
			// Achievements.dat in the data folder.
			Assert.Contains(Achievements.Current.data, a => a.id == "social" && a.progress == 1f);
			Assert.True(File.Exists(Path.Combine(DataDir, "Achievements.dat")));
		}
	}
}
