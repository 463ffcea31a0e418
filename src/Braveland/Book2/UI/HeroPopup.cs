/*
 * Extends the base hero popup with a tab button that swaps it for another popup, and with an items
 * tutorial that can replace the base start logic. The tab handler instantiates the popup held by
 * the button, pushes this one back and closes it once the new one is visible. When the world map
 * flags the items tutorial, the coroutine guides the player to the slot of a new, unequipped item
 * before handing over to the base start logic.
 */
using System.Collections;
using Braveland.Book2.GameData;
using Braveland.GameData;
using UnityEngine;
using Player = Braveland.Book2.GameData.Player;

namespace Braveland.Book2.UI
{
	public class HeroPopup : global::HeroPopup
	{
		public const string TutorialId = "items";
		public PPButtonBase skillsButton;

		protected override void OnOpen()
		{
			// The handler is attached only while open and is removed in OnClose.
			skillsButton.Tap = OnHeaderTabTap;
			base.OnOpen();
		}
		protected override void OnClose()
		{
			skillsButton.Tap = null;
			base.OnClose();
		}

		void OnHeaderTabTap(PPButtonBase button)
		{
			if(_locked)
				return;
			
			// Stays locked afterwards, because this popup closes once the new one is visible and
			// must not start a second transition.
			_locked = true;
			var popup = ((GameObject) Instantiate(button.ObjectReference, transform.position, Quaternion.identity)).GetComponent<Popup>();
			transform.Translate(0, 0, 5);
			popup.gameObject.SetActive(true);
			StartCoroutine(WaitForPopup(popup));
		}
		
		IEnumerator WaitForPopup(Popup popup)
		{
			do
				yield return null;
			while(!popup.isVisible);
			
			Close();
		}

		protected override void StartLogic()
		{
			if(WorldMap.current.itemsTutorial)
				StartCoroutine(ItemsTutorialCoroutine());
			else
				base.StartLogic();
		}
		
		IEnumerator ItemsTutorialCoroutine()
		{
			var player = Player.Current;
			var save = Save.Current;
			// Picks the first new item that is not what is currently equipped in that item's slot,
			// or null when there is none.
			var itemInfo = player.Items.Find(x => x.IsNew && player.GetEquippedItem(x.Item.slot) != x.Item);
			if(itemInfo == null)
			{
				WorldMap.current.itemsTutorial = false;
				save.Progress.completedTutorials.Add(TutorialId);
				base.StartLogic();
				yield break;
			}
			var item = itemInfo.Item;
			
			okButton.ShouldReceiveInput = false;
			armyButton.ShouldReceiveInput = false;
			skillsButton.ShouldReceiveInput = false;
			for(var i = 0; i < _slots.Count; i++)
				_slots[i].button.ShouldReceiveInput = false;
			
			_locked = true;
			
			// Only the slot matching the item's slot gets input and an arrow; if no slot matches,
			// the loop does nothing and input is restored below.
			for(var i = 0; i < _slots.Count; i++)
			{
				if(_slots[i].slot != item.slot)
					continue;
				
				var b = _slots[i].button;
				b.ShouldReceiveInput = true;
				
				var pos = b.transform.position;
				pos.z -= 5;
				var msg = (BattleTutorialMessageArrow) Instantiate(WorldMap.current.tutorialMessageArrowPrototype, pos, Quaternion.identity);
				// The arrow faces right when the slot sits right of x = 0.
				msg.right = pos.x > 0;
				msg.SetLocalizedText("Tutorial2.Items.2", BattleTutorialLogic.GetMessage("Tutorial2.Items.2"));
				
				while(!b.fireAction)
					yield return null;
				
				msg.Close();
				
				pos = transform.position;
				pos.z -= 5;
				var popup = (HeroItemsPopup) Instantiate(itemsPopupPrototype, pos, Quaternion.identity);
				popup.slot = item.slot;
				popup.gameObject.SetActive(true);
				
				StartCoroutine(WaitForItems(popup));
				
				b.ShouldReceiveInput = false;
				break;
			}
			
			okButton.ShouldReceiveInput = true;
			armyButton.ShouldReceiveInput = true;
			skillsButton.ShouldReceiveInput = true;
			for(var i = 0; i < _slots.Count; i++)
				_slots[i].button.ShouldReceiveInput = true;
			
			_locked = false;
			
			base.StartLogic();
		}
	}
}
