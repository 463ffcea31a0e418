/*
 * Army popup that routes taps on skillsButton to a handler only while the popup is open. A tap
 * opens the button's referenced popup at this position, pushes this popup back, and closes it once
 * the new popup becomes visible.
 */
using System.Collections;
using PixelPizza;
using UnityEngine;
using Braveland.GameData;
using Braveland.Book2.GameData;

namespace Braveland.Book2.UI {
  public class ArmyPopup : global::ArmyPopup {
    public PPButtonBase skillsButton;
    
    protected override void OnOpen() {
      skillsButton.Tap = OnHeaderTabTap;
      base.OnOpen();
    }
    
    protected override void OnClose() {
      skillsButton.Tap = null;
      base.OnClose();
    }
    
    void OnHeaderTabTap(PPButtonBase button) {
      // Ignored while locked or in a tutorial; the lock is set at once so repeated taps cannot
      // open several popups.
      if (_locked || _tutorial)
        return;
      _locked = true;

      var popup = ((GameObject) Instantiate(button.ObjectReference, transform.position, Quaternion.identity)).GetComponent<Popup>();
      // Moves this popup 5 units along z so the new popup, created at the old position, sits in
      // front.
      transform.Translate(0, 0, 5);
      popup.gameObject.SetActive(true);
      StartCoroutine(WaitForPopup(popup));
    }

    /// <summary>
    /// Checks once per frame and closes only after the new popup reports it is visible.
    /// </summary>
    private IEnumerator WaitForPopup(Popup popup) {
      do {
        yield return null;
      } while (!popup.isVisible);
      Close();
    }
  }
}
