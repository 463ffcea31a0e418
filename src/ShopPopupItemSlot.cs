/*
 * Displays one shop item and handles buying it or showing its hint. ShopPopup assigns popup and
 * item and then calls Initialize. Start loads the icon and calls Refresh, which picks the sold-out
 * or in-stock look. Refresh enables the buy button only when the item is in stock, can be bought
 * and the player's gold covers the cost cached by RefreshNormal. Taps are ignored while
 * popup.lockCount is above zero, and the buy and hint coroutines raise it themselves while the
 * item's own coroutine runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Braveland;
using Braveland.GameData;
using PPTech;

public class ShopPopupItemSlot : MonoBehaviour {

	/**
	 * opacity
	 */
	public PPOpacityController opacityController;

	/**
	 * item picture sprite
	 */
	public PPSprite image;

	/**
	 * sold sprite
	 */
	public PPOpacityController doneSprite;

	/**
	 * item price label
	 */
	public TextMesh priceText;

	/**
	 * purchase button
	 */
	public PPButtonBase buyButton;

	/**
	 * buy button container
	 */
	public PPOpacityController buyOpacity;

	public PPTextMesh amountText;

	public PPOpacityController amountLabels;

	public PPOpacityController unitLabels;

	public PPTextMesh unitText;

	public PPSprite hintSprite;

	public PPSpriteButton hintButton;

	public PPSprite coinSprite;
	/**
	 * item amount change animation prototype
	 */
	public ShopPopupItemSlotAmountAnimation amountAnimation;

	/**
	 * parent magic castle popup
	 */
	[NonSerialized]
	public ShopPopup popup;

	/**
	 * represented item reference
	 */
	[NonSerialized]
	public ShopItem item;

	// private item cost
	private int _cost;

	// battle tutorial message
	private BattleTutorialMessageArrow _msg;

	public virtual void Initialize()
	{
	}

	/// <summary>
	/// The default returns an animation with no enumerator, so ShopPopup leaves this slot out when
	/// ordering appear animations.
	/// </summary>
	public virtual ShopPopupItemSlotAnimation OnAppear()
	{
		return new ShopPopupItemSlotAnimation();
	}

	/// <summary>
	/// Places the tutorial arrow at the buy button, 5 units lower on z, and keeps it so that the
	/// first completed purchase closes it.
	/// </summary>
	public void ShowTutorialMessage(BattleTutorialMessageArrow msg)
	{
		Vector3 p = buyButton.transform.position;
		p.z -= 5.0f;
		msg.transform.position = p;
		_msg = msg;
	}

	public virtual void Refresh()
	{
		if (item == null)
			return;

		if (item.amount > 0)
			RefreshNormal();
		else
			RefreshSoldOut();

		if (item.amount <= 0 || !item.CanBeBought())
		{
			buyButton.IsEnabled = false;
			buyButton.Tap = null;
		}
		else
		{
			Player player = Save.Current.Player;
			// _cost here is the value RefreshNormal has just stored, because the in-stock branch
			// above always runs it first.
			if (player.Gold >= _cost)
			{
				buyButton.IsEnabled = true;
				buyButton.Tap = OnBuyTap;
			}
			else
			{
				buyButton.IsEnabled = false;
				buyButton.Tap = null;
			}
		}
	}

	private void RefreshSoldOut()
	{
		image.opacity = 0.0f;
		doneSprite.opacity = 1.0f;
		buyOpacity.opacity = 0.0f;
		hintSprite.opacity = 0.0f;
		hintButton.IsEnabled = false;
		hintButton.Tap = null;
		unitLabels.opacity = 0.0f;
		amountLabels.opacity = 0;
	}

	private void RefreshNormal()
	{
		image.opacity = 1.0f;
		doneSprite.opacity = 0.0f;
		buyOpacity.opacity = 1.0f;

		if (item.HasHint())
		{
			hintSprite.opacity = 1.0f;
			hintButton.IsEnabled = true;
			hintButton.Tap = OnHintTap;
		}
		else
		{
			hintSprite.opacity = 0.0f;
			hintButton.IsEnabled = false;
			hintButton.Tap = null;
		}

		string comment = item.GetComment();
		if (string.IsNullOrEmpty(comment))
		{
			unitLabels.opacity = 0.0f;
		}
		else
		{
			unitLabels.opacity = 1.0f;
			unitText.text = comment;
		}

		int amount = item.amount;
		if (item.hasAmountLabel && amount >= 0)
		{
			amountText.text = amount.ToString();
			amountLabels.opacity = 1.0f;
		}
		else
		{
			amountLabels.opacity = 0.0f;
		}

		doneSprite.opacity = (amount <= 0) ? 1.0f : 0.0f;

		_cost = item.GetCost();
		if (_cost > 0)
		{
			priceText.text = _cost.ToString();
			coinSprite.opacity = 1.0f;
		}
		else
		{
			// For a free item the price text is centred over the slot and the coin icon is hidden.
			priceText.anchor = TextAnchor.MiddleCenter;

			Transform t = priceText.transform;
			Vector3 l = t.localPosition;
			l.x = 0.0f;
			t.localPosition = l;

			Utilities.SetText(priceText, Localization.GetMessage("Shop.FreeSmall"));

			coinSprite.opacity = 0.0f;
		}
	}

	private void Start()
	{
		// Disabled before the item check, so a slot without an item never accepts a purchase.
		buyButton.IsEnabled = false;

		if (item == null)
		{
			Debug.LogError("No shop item");
			return;
		}

		ShopItemIconInfo ii = item.GetIcon();
		if (ii.bundle != null && string.IsNullOrEmpty(ii.sprite) == false)
		{
			image.ChangeBundle(ii.bundle);
			image.Play(ii.sprite);

			if (ii.position == ShopItemIconPosition.Top)
				image.offset = new Vector2(0.0f, 57.0f);

			if (ii.scale != 1.0f)
				image.scale = new Vector2(ii.scale, ii.scale);
		}

		Refresh();
	}

	private void OnBuyTap(PPButtonBase button)
	{
		if (popup.lockCount > 0)
			return;

		// check gold
		Player player = Save.Current.Player;
		// Gold is taken before the item changes. If SpendGold refuses, refreshing the popup
		// updates every slot's buttons to the current gold.
		if (player.SpendGold(_cost) == false)
		{
			popup.Refresh();
			return;
		}

		// The amount before the decrease feeds the amount animation; an item with amount 0 or less
		// is not decreased.
		int originalAmount = item.amount;

		if (originalAmount > 0)
			item.DecreaseAmount(1);

		StartCoroutine(Buy(originalAmount));
	}

	private void OnHintTap(PPButtonBase button)
	{
		if (popup.lockCount > 0)
			return;

		StartCoroutine(Hint());
	}

	private IEnumerator Buy(int originalAmount)
	{
		++popup.lockCount;

		IEnumerator ie = item.Buy();
		if (ie != null)
		{
			while (ie.MoveNext())
				yield return ie.Current;
		}

		int newAmount = item.amount;
		// Shows the old count fading over the new one: a change from 3 to 2 spawns a copy labelled
		// 3 on top of the label that now reads 2.
		if (newAmount != originalAmount && item.hasAmountLabel && newAmount >= 0)
		{
			ShopPopupItemSlotAmountAnimation ani = (ShopPopupItemSlotAmountAnimation)UnityEngine.Object.Instantiate(amountAnimation, amountText.transform.position, Quaternion.identity);
			ani.opacityController.opacityController = amountLabels;
			ani.label.text = originalAmount.ToString();
			ani.gameObject.SetActive(true);
		}

		popup.Refresh();
		--popup.lockCount;

		// After the tutorial purchase the arrow closes, and every buy and hint button stops taking
		// input, which leaves only the close button.
		if (_msg)
		{
			_msg.Close();
			_msg = null;
			buyButton.ShouldReceiveInput = false;
			popup.SetTutorialClose();
		}
	}

	private IEnumerator Hint()
	{
		// Same lock-and-refresh pattern as Buy, wrapped around the item's hint coroutine.
		++popup.lockCount;

		IEnumerator ie = item.ShowHint();
		if (ie != null)
		{
			while (ie.MoveNext())
				yield return ie.Current;
		}

		popup.Refresh();
		--popup.lockCount;
	}
}
