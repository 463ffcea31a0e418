/*
 * Each frame advances a shift wrapped to 0..1 by Speed per second and passes it to the material's
 * Shift property. An optional opacity controller enables the component and renderer above zero
 * opacity, or below full opacity with Invert.
 */
using UnityEngine;

public class ScrollTexture : MonoBehaviour, IPPOpacityControllable {
  public PPOpacityController OpacityController;
  public bool Invert = false;
  private float Shift;
  public float Speed = 0.2f;

  void IPPOpacityControllable.ControllerOpacityChanged(float value) {
    if (!this) return;
    // With Invert, for example, opacity 1 disables scrolling and 0.5 enables it.
    var enable = Invert ? value < 1.0f : value > 0f;
    if (enable != enabled) {
      enabled = enable;
      var r = renderer;
      if (r)
        r.enabled = enable;
    }
  }

	void Start() {
    if (OpacityController)
      OpacityController.Register(this);
  }

  void Update() {
    Shift = Mathf.Repeat(Shift + Speed * Time.deltaTime, 1.0f);
    renderer.material.SetFloat("Shift", Shift);
  }

  private void OnDestroy() {
    if (OpacityController)
      OpacityController.Unregister(this);
  }
}
