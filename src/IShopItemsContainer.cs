using LitJson;
using UnityEngine;

/// <summary>
/// What a ShopItem needs from the shop that holds it: its saved state, running its scripts,
/// refreshing the cards and the info popups of its hints.
/// </summary>
public interface IShopItemsContainer {
	/// <summary>The item's saved state (e.g. the amount left), created on first use.</summary>
	JObject ResolveConfig(ShopItem item);

	/// <summary>Starts the named script with the item as argument; null when none ran.</summary>
	Coroutine RunScript(string script, ShopItem item);

	/// <summary>Redraws the cards after a purchase.</summary>
	void Refresh();

	Popup MakeInfo(string title, string text, string comment, PPSpriteBundle bundle, string sprite);

	UnitInfoShortPopup MakeUnitInfoPopup(CreatureMetadata creature);
}
