/*
 * Extends the credits popup so the names under _qaContainer take turns at one shared spot. On
 * configure, each child gets an opacity controller, and only the first starts visible. On appear,
 * a coroutine endlessly cross-fades from one name to the next after _qaWaitTime seconds. Cycling
 * happens only with two or more names; otherwise _names stays null and the coroutine never starts.
 */
using System.Collections;
using PixelPizza;
using UnityEngine;

namespace Braveland.Book2 {
  public class CreditsPopup : global::CreditsPopup {
    [SerializeField]
    private Transform _qaContainer;
    
    private PPOpacityController[] _names;

    [SerializeField]
    private float _qaWaitTime = 3;

    protected override void OnConfigure() {
      base.OnConfigure();
      // With zero or one child, _names stays null, which OnAppear reads as "nothing to cycle".
      if (_qaContainer.childCount > 1) {
        _names = new PPOpacityController[_qaContainer.childCount];
        for (int i = 0; i < _qaContainer.childCount; i++) {
          Transform t = _qaContainer.GetChild(i);
          PPOpacityController controller = t.gameObject.AddComponent<PPOpacityController>();
          controller.opacityController = opacityController;
          // Only index 0 starts opaque; every other name starts fully transparent.
          controller.opacity = i != 0 ? 0 : 1;
          controller.controllables = new[] { t.GetComponent<PPTextMesh>() };
          _names[i] = controller;
        }
      }
    }

    protected override void OnAppear() {
      base.OnAppear();
      if (_names != null) {
        StartCoroutine(ChangeQACoroutine());
      }
    }

    private IEnumerator ChangeQACoroutine() {
      int i = 0;
      while (true) {
        yield return new WaitForSeconds(_qaWaitTime);
        
        // The index wraps: with three names the order is 0, 1, 2, 0, and so on.
        int j = (i + 1) % _names.Length;
        // t grows by 2 × deltaTime each frame, so a fade lasts about half a second whatever the
        // frame rate.
        for (float t = 0; t < 1; t += 2F * Time.deltaTime) {
          _names[i].opacity = 1 - t;
          _names[j].opacity = t;
          yield return null;
        }
        // The loop exits with t just below 1, so final opacities are set exactly here to avoid
        // leftover partial values.
        _names[i].opacity = 0;
        _names[j].opacity = 1;
        i = j;
      }
    }
  }
}
