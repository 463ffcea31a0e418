using Braveland;
using Braveland.GameData;
using RalteNex;
using UnityEngine;

/// <summary>
/// Edition-wide switches: whether this copy is the free trial, whether battles are played as part
/// of the story, where the other book is sold, and the purchase of the full game.
/// </summary>
public static class Game {
	/// <summary>The store's id of the full game (a placeholder, like the other service ids).</summary>
	public const string FullGameProductId = "YOUR_FULL_GAME_PRODUCT_ID";
	/// <summary>The store's package name of the other book (a placeholder).</summary>
	public const string AnotherBookPackage = "YOUR_ANOTHER_BOOK_PACKAGE";
	const float AlertZ = 10f;

	static readonly string[] _anotherBookUrls = new string[] {
		"market://details?id=" + AnotherBookPackage,
		"https://play.google.com/store/apps/details?id=" + AnotherBookPackage
	};

	/// <summary>
	/// True until the game is unlocked: for good (SystemData.IsUnlocked, saved in System.dat) or
	/// for this run (IsTemporaryUnlocked).
	/// </summary>
	public static bool IsTrial {
		get {
			SystemData data = SystemData.Current;
			return !data.IsUnlocked && !data.IsTemporaryUnlocked;
		}
	}

	/// <summary>
	/// Battles are played from the story's world map (enemies met for the first time are shown,
	/// flawless wins count). This edition has no other mode.
	/// </summary>
	public static bool IsStoryMode {
		get { return true; }
	}

	/// <summary>The other book's store pages, the store app's link first, then the web page.</summary>
	public static string[] AnotherBookAdUrlsGooglePlay {
		get { return (string[])_anotherBookUrls.Clone(); }
	}

	/// <summary>
	/// A purchase button's tap: asks the store for the full game; when the store takes no
	/// payments, says so in an alert.
	/// </summary>
	public static void OnPurchaseTap(PPButtonBase button) {
		IapManager iap = GlobalSingletonBehaviour<IapManager>.current;
		if (iap.CanMakePayments) {
			iap.Purchase(FullGameProductId);
			return;
		}
		AlertPopup alert = AlertPopup.Create(AlertZ, Localization.GetMessage("Popups.PurchaseUnavailable"));
		alert.gameObject.SetActive(true);
	}
}
