using System.Collections;
using System.Collections.Generic;
using Braveland.GameData;
using RalteNex;
using UnityEngine;

/// <summary>
/// The hero's items for one equipment slot, as cards: tapping a card equips its item (tapping the
/// equipped one takes it off), its sell button sells it after a yes/no prompt. Closing the popup
/// marks the slot's items as seen.
/// </summary>
public class HeroItemsPopup : Popup {
	const float PromptZOffset = 5f;

	public PPButtonBase okButton;
	public HeroItemsPopupItem itemPrototype;
	public Transform itemsContainer;
	/// <summary>Cards a row.</summary>
	public int columns = 2;
	/// <summary>From one card to the next in a row (x) and to the next row (y).</summary>
	public Vector2 itemSpacing = new Vector2(300f, -150f);

	/// <summary>The slot whose items are shown; set before the popup starts.</summary>
	[System.NonSerialized]
	public PlayerItemSlot slot;

	protected List<HeroItemsPopupItem> _items;
	/// <summary>The card of the item equipped in the slot, if any.</summary>
	protected HeroItemsPopupItem _acceptedItem;

	List<PlayerItem> _playerItems;
	bool _locked;

	protected override void OnConfigure() {
		Player player = Save.Current.Player;
		Item equipped = player.GetEquippedItem(slot);
		_items = new List<HeroItemsPopupItem>();
		_playerItems = new List<PlayerItem>();
		foreach (PlayerItem playerItem in player.Items) {
			if (playerItem == null || playerItem.Item == null || playerItem.Item.slot != slot) {
				continue;
			}
			HeroItemsPopupItem card = (HeroItemsPopupItem)Instantiate(itemPrototype);
			card.transform.parent = itemsContainer;
			card.opacityController.opacityController = opacityController;
			card.Configure(playerItem.Item, playerItem.IsNew);
			card.itemButton.ComponentReference = card;
			card.sellButton.ComponentReference = card;
			card.itemButton.Tap = OnItemTap;
			card.sellButton.Tap = OnSellTap;
			// Only the first card of an item owned twice shows as equipped.
			bool accepted = _acceptedItem == null && playerItem.Item == equipped;
			card.Accept(accepted);
			if (accepted) {
				_acceptedItem = card;
			}
			card.gameObject.SetActive(true);
			_items.Add(card);
			_playerItems.Add(playerItem);
		}
		Layout();
	}

	protected override void OnOpen() {
		okButton.Tap = OnOkTap;
	}

	protected override void OnClose() {
		okButton.Tap = null;
		for (int i = 0; i < _items.Count; i++) {
			_items[i].itemButton.Tap = null;
			_items[i].sellButton.Tap = null;
		}
		bool changed = false;
		foreach (PlayerItem playerItem in Save.Current.Player.Items) {
			if (playerItem != null && playerItem.IsNew && playerItem.Item != null && playerItem.Item.slot == slot) {
				playerItem.IsNew = false;
				changed = true;
			}
		}
		if (changed) {
			Save.Current.Store();
		}
	}

	void OnOkTap(PPButtonBase button) {
		if (_locked) {
			return;
		}
		Close(button);
	}

	/// <summary>Equips the card's item, or takes it off when it is the one equipped.</summary>
	void OnItemTap(PPButtonBase button) {
		if (_locked) {
			return;
		}
		HeroItemsPopupItem card = (HeroItemsPopupItem)button.ComponentReference;
		Player player = Save.Current.Player;
		if (card == _acceptedItem) {
			player.SetEquippedItem(slot, null);
			card.Accept(false);
			_acceptedItem = null;
			Save.Current.Store();
			return;
		}
		if (player.Level < card.item.minLevel) {
			AlertPopup alert = AlertPopup.Create(transform.position.z - PromptZOffset,
				Localization.GetMessageFormat("Hero.MinLevelRequired", card.item.minLevel.ToString()));
			alert.gameObject.SetActive(true);
			return;
		}
		player.SetEquippedItem(slot, card.item);
		if (_acceptedItem != null) {
			_acceptedItem.Accept(false);
		}
		card.Accept(true);
		_acceptedItem = card;
		Save.Current.Store();
	}

	void OnSellTap(PPButtonBase button) {
		if (_locked) {
			return;
		}
		StartCoroutine(Sell((HeroItemsPopupItem)button.ComponentReference));
	}

	/// <summary>
	/// Asks, then sells the card's item for its sell price; an equipped item is taken off first.
	/// </summary>
	IEnumerator Sell(HeroItemsPopupItem card) {
		_locked = true;
		PromptPopup prompt = PromptPopup.Create(transform.position.z - PromptZOffset,
			Localization.GetMessageFormat("Hero.SellPrompt", card.item.title, card.sellPrice.ToString()));
		prompt.gameObject.SetActive(true);
		yield return prompt.WaitForResult();
		if (prompt.result == PromptPopupResult.Yes) {
			Player player = Save.Current.Player;
			int index = _items.IndexOf(card);
			if (card == _acceptedItem) {
				player.SetEquippedItem(slot, null);
				_acceptedItem = null;
			}
			player.Items.Remove(_playerItems[index]);
			player.AddGold(card.sellPrice);
			_items.RemoveAt(index);
			_playerItems.RemoveAt(index);
			Destroy(card.gameObject);
			Layout();
			Save.Current.Store();
		}
		_locked = false;
	}

	void Layout() {
		int perRow = Mathf.Max(1, columns);
		for (int i = 0; i < _items.Count; i++) {
			_items[i].transform.localPosition = new Vector3((i % perRow) * itemSpacing.x, (i / perRow) * itemSpacing.y, 0f);
		}
	}
}
