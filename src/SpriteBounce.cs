/*
 * Plays the required Animation while its opacity controller reports visibility, copying
 * animatedScale onto the sprite each frame. When the sprite's scale is changed elsewhere, that
 * change is copied back into animatedScale. Hiding stops the clip and coroutine and restores the
 * scale read at Start.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(PPSprite))]
public class SpriteBounce : MonoBehaviour, IPPOpacityControllable {

  [HideInInspector]
  public Vector2 animatedScale;

  private PPSprite _sprite;
  private IEnumerator _animation;
  private Vector2 _scale;
  private Vector2 _originalScale;

  /// <summary>
  /// Null until the first opacity notification, so the first call always acts.
  /// </summary>
  private bool? _state;

  void IPPOpacityControllable.ControllerOpacityChanged(float value) {
    var visible = value > 0f;
    if (_state == visible)
      return;

    _state = visible;
    if (visible) {
      if (_animation == null && this && gameObject.activeInHierarchy) {
        // Restarting from the original scale keeps a previously interrupted bounce from leaving
        // the sprite resized.
        _sprite.scale = _originalScale;
        StartCoroutine(_animation = AnimateCoroutine());
      }
    }
    else if (_animation != null) {
      StopCoroutine(_animation);
      _animation = null;
      animation.Stop();
      _sprite.scale = _originalScale;
    }
  }

  void Start() {
    _sprite = GetComponent<PPSprite>();
    _scale = _originalScale = _sprite.scale;
    if (_sprite.opacityController)
      _sprite.opacityController.Register(this);
  }

  IEnumerator AnimateCoroutine() {
    var anim = animation;
    anim.Play();
    while (anim.isPlaying) {
      if (animatedScale != _scale)
        _sprite.scale = _scale = animatedScale;
      else if (_sprite.scale != _scale)
        animatedScale = _scale = _sprite.scale;
      yield return null;
    }
    _animation = null;
  }

  void OnDestroy() {
    if (_sprite && _sprite.opacityController)
      _sprite.opacityController.Unregister(this);
  }
}
