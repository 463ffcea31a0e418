/*
 * World-map items tutorial, started on open when the map's itemsTutorial flag is set. All buttons
 * are locked, and the first new item not yet accepted is unlocked and pointed at with an arrow
 * until it is tapped. Input is then restored, the flag is cleared, and "items" is saved as a
 * completed tutorial.
 */
using System.Collections;
using Braveland.GameData;
using UnityEngine;

namespace Braveland.Book2.UI {
  public class HeroItemsPopup : global::HeroItemsPopup {
    protected override void OnOpen() {
      base.OnOpen();
      if (WorldMap.current.itemsTutorial)
        StartCoroutine(ItemsTutorialCoroutine());
    }
    
    private IEnumerator ItemsTutorialCoroutine() {
      Save save = Save.Current;
      okButton.ShouldReceiveInput = false;
      // Locks icon, item and sell buttons on every row, so only the highlighted item can be
      // tapped.
      for (int i = 0; i < _items.Count; i++) {
        HeroItemsPopupItem it = _items[i];
        it.iconButton.ShouldReceiveInput = false;
        it.itemButton.ShouldReceiveInput = false;
        it.sellButton.ShouldReceiveInput = false;
      }
      for (int i = 0; i < _items.Count; i++) {
        HeroItemsPopupItem it = _items[i];
        if (!it.isNew || _acceptedItem == it)
          continue;
        it.itemButton.ShouldReceiveInput = true;
        it.iconButton.ShouldReceiveInput = true;
        // The arrow sits 5 units nearer on z, and it faces right or down by the screen quadrant of
        // the item image.
        Vector3 pos = it.itemImage.transform.position;
        pos.z -= 5;
        BattleTutorialMessageArrow msg = (BattleTutorialMessageArrow) Instantiate(WorldMap.current.tutorialMessageArrowPrototype, pos, Quaternion.identity);
        msg.right = pos.x > 0;
        msg.down = pos.y < 0;
        msg.SetLocalizedText("Tutorial2.Items.3", BattleTutorialLogic.GetMessage("Tutorial2.Items.3"));
        // Polls each frame until either button of the highlighted item fires.
        while (!it.itemButton.fireAction && !it.iconButton.fireAction) {
          yield return null;
        }
        msg.Close();
        it.itemButton.ShouldReceiveInput = false;
        it.iconButton.ShouldReceiveInput = false;
        // Only one item is highlighted, even when several are new.
        break;
      }
      // Input is restored and the tutorial is saved as completed even when no row qualified for
      // the arrow.
      okButton.ShouldReceiveInput = true;
      for (int i = 0; i < _items.Count; i++) {
        HeroItemsPopupItem it = _items[i];
        it.iconButton.ShouldReceiveInput = true;
        it.itemButton.ShouldReceiveInput = true;
        it.sellButton.ShouldReceiveInput = true;
      }
      WorldMap.current.itemsTutorial = false;
      save.Progress.completedTutorials.Add("items");
      save.Store();
    }
  }
}
