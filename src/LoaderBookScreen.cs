using System.Collections;
using Braveland.GameData;
using RalteNex;
using UnityEngine;

/// <summary>
/// The root script of the loader scene, the first the game runs: it loads the languages (with the
/// filters a book's subclass hooks before calling Awake), shows the main loading screen, starts
/// the game's services, then goes to the main menu with the loading screen still up.
/// </summary>
public class LoaderBookScreen : MonoBehaviour {
	protected virtual void Awake() {
		ProductsManager.Initialize();
		// Reading the language loads the language list now, so the filters apply and the
		// language is fixed before any text is shown.
		Debug.Log("Language: " + Localization.GetLocaleName(Localization.currentLocale));
		Loader.ShowMain();
	}

	protected virtual IEnumerator Start() {
		// One frame with the loading screen drawn before the services start.
		yield return null;
		// The services are made on first use; the save manager and the statistics start now.
		GlobalSingletonBehaviour<SaveManager>.current.storeEnabled = true;
		GlobalSingletonBehaviour<StatisticsManager>.current.enabled = true;
		Loader.FinishLoadingMain();
		yield return null;
		ProductsManager.LoadLevel("mainmenu");
	}
}
