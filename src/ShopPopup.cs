/*
 * Builds and runs the shop popup. OnConfigure creates one slot per entry in items, centred under
 * slots, switches to an alternate background when there are more than three items, and ties the
 * gold label to the player's gold. OnOpen may start a one-time tutorial on a free item, and
 * OnAppear plays the slots' appear animations in priority order. While lockCount is above zero the
 * slots ignore buy and hint taps. items must be filled before OnConfigure, which sizes the slot
 * array from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Braveland;
using Braveland.GameData;
using PPTech;

/// <summary>
/// magic castle store popup
/// </summary>
public class ShopPopup : Popup {

	public const string TutorialId = "shop";

	public Transform slots;

	public ShopPopupItemSlot slotPrototype;

	/**
	 * items' horizontal spacing
	 */
	public float slotsSpacing;

	/**
	 * close popup button
	 */
	public PPButtonBase closeButton;

	/**
	 * gold label
	 */
	public TextMesh goldText;

	/**
	 * the tutorial message prototype
	 */
	public BattleTutorialMessageArrow tutorialMessagePrototype;

	/**
	 * popup items
	 */
	public List<ShopItem> items { get; private set; }

	/**
	 * if greater than 0, popup is blocked
	 */
	public int lockCount { get; set; }

	/// <summary>
	/// Built in OnConfigure in item order; Refresh, SetTutorialClose, OnOpen and OnAppear all read
	/// it, so OnConfigure must run before them.
	/// </summary>
	private ShopPopupItemSlot[] _slots;

	/**
	 * constructor
	 */
	public ShopPopup()
	{
		items = new List<ShopItem>(4);
	}

	/**
	 * refresh popup
	 */
	public void Refresh()
	{
		foreach (ShopPopupItemSlot slot in _slots)
			slot.Refresh();
	}

	/**
	 * set close button for tutorials
	 */
	public void SetTutorialClose()
	{
		// Called after the tutorial purchase, so that only the close button keeps taking input.
		closeButton.ShouldReceiveInput = true;

		for (int i = 0; i < _slots.Length; i++)
		{
			var slot = _slots[i];
			slot.buyButton.ShouldReceiveInput = false;
			slot.hintButton.ShouldReceiveInput = false;
		}
	}

	// from Popup
	protected override void OnConfigure()
	{
		base.OnConfigure();

		if (items.Count > 3)
		{
			var sprite = GetComponent<PPSprite>();
			if (sprite && sprite.startSprite == "back")
			{
				sprite.Play("back2");

				Transform trans = transform;
				Transform child;

				if (child = trans.Find("Title"))
					child.localPosition = new Vector3(0.0f, 182.0f, -4.0f);

				if (child = trans.Find("Close"))
					child.localPosition = new Vector3(360.0f, 177.0f, -1.0f);

				if (child = trans.Find("Coin"))
					child.localPosition = new Vector3(-60.0f, -198.0f, -1.0f);

				if (child = trans.Find("Gold"))
					child.localPosition = new Vector3(28.0f, -203.0f, -3.0f);
			}
		}

		Vector3 position = slots.position;
		// With 3 items and spacing 100, the first slot starts 100 left of slots, which places the
		// slots at -100, 0 and +100.
		position.x -= (items.Count - 1) * 0.5f * slotsSpacing;

		_slots = new ShopPopupItemSlot[items.Count];
		for (int i = 0; i < items.Count; i++)
		{
			ShopPopupItemSlot newSlot = (ShopPopupItemSlot)UnityEngine.Object.Instantiate(slotPrototype, position, Quaternion.identity);
			newSlot.transform.parent = slots;
			newSlot.opacityController.opacityController = opacityController;
			position.x += slotsSpacing;

			newSlot.popup = this;
			newSlot.item = items[i];
			_slots[i] = newSlot;

			newSlot.gameObject.SetActive(true);
			newSlot.Initialize();
		}

		goldText.text = Save.Current.Player.Gold.ToString();
		// The handler is removed again in OnDestroy.
		Save.Current.Player.GoldChanged += OnGoldChanged;
	}

	private void OnGoldChanged(object sender, EventArgs e)
	{
		goldText.text = Save.Current.Player.Gold.ToString();
	}

	// from Popup
	protected override void OnOpen()
	{
		base.OnOpen();
		closeButton.Tap += Close;

		// The tutorial id is saved as soon as a qualifying slot is found, before the player acts,
		// so the tutorial starts at most once per save.
		if (Save.Current.Progress.disableTutorial == false && !Save.Current.Progress.completedTutorials.Contains(TutorialId))
		{
			int tutorialSlot = -1;
			for (int i = 0; i < _slots.Length; i++)
			{
				PlayerItemShopItem item = _slots[i].item as PlayerItemShopItem;
				if (item == null)
					continue;

				// The first PlayerItemShopItem that is in stock, can be bought and costs nothing
				// is chosen.
				if (item.amount > 0 && item.CanBeBought() && item.GetCost() == 0)
				{
					Save.Current.Progress.completedTutorials.Add(TutorialId);
					tutorialSlot = i;
					break;
				}
			}

			if (tutorialSlot >= 0)
			{
				// Only the chosen slot's buy button stays usable; the close button and every other
				// button stop taking input.
				closeButton.ShouldReceiveInput = false;
				for (int j = 0; j < _slots.Length; j++)
				{
					var slot = _slots[j];

					if (j == tutorialSlot)
					{
						slot.hintButton.ShouldReceiveInput = false;

						var msg = (BattleTutorialMessageArrow)UnityEngine.Object.Instantiate(tutorialMessagePrototype);

						msg.SetLocalizedText("Tutorial.Shop.1", Localization.GetMessage("Tutorial.Shop.1"));
						slot.ShowTutorialMessage(msg);
						// With 4 slots the limit is 2, so only index 3 shows the arrow on the
						// right.
						if (j > _slots.Length / 2)
							msg.right = true;
					}
					else
					{
						slot.buyButton.ShouldReceiveInput = false;
						slot.hintButton.ShouldReceiveInput = false;
					}
				}
			}
		}
	}

	// from Popup
	protected override void OnAppear()
	{
		// here we collect a "set" of animations and then on main coroutine we play them one by one

		List<ShopPopupItemSlotAnimation> appearList = null;

		for (int i = 0; i < _slots.Length; i++)
		{
			ShopPopupItemSlotAnimation animation = _slots[i].OnAppear();
			if (animation.animation != null)
			{
				if (appearList == null)
					appearList = new List<ShopPopupItemSlotAnimation>(_slots.Length);

				// Keeps appearList in ascending priority order. Searching for priority + 1 puts
				// the new entry after those of equal priority, and a negative result is
				// complemented into the insertion index.
				int j = PPUtilities.BinarySearchFirst(appearList,		// list
						animation.priority + 1,							// value
						(a) => { return a.priority; },					// getter
						(int a, int b) => { return (a - b); });			// comparer

				if (j < 0)
					j = ~j;

				appearList.Insert(j, animation);
			}
		}

		if (appearList != null)
			StartCoroutine(OnAppearCoroutine(appearList));
	}

	// from Popup
	protected override void OnDestroy()
	{
		Save.Current.Player.GoldChanged -= OnGoldChanged;
		// Saves the game whenever the popup is destroyed, after the gold handler is detached.
		Save.Current.Store();
		base.OnDestroy();
	}

	private IEnumerator OnAppearCoroutine(List<ShopPopupItemSlotAnimation> appearList)
	{
		// The lock is held until every animation has run to its end, with 0.25 s between them, so
		// taps wait for the whole sequence.
		++lockCount;

		for (int i = 0; i < appearList.Count; i++)
		{
			// wait between appearing
			if (i != 0)
				yield return new WaitForSeconds(0.25f);

			// play appearing

			ShopPopupItemSlotAnimation anim = appearList[i];
			IEnumerator ie = anim.animation;

			while (ie.MoveNext())
				yield return ie.Current;
		}

		--lockCount;
	}
}
