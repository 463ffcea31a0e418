/*
 * Moves a target back and forth between its origin and origin plus offset, ping-ponging over
 * period with the chosen easing. A coroutine advances time each frame. It runs while the component
 * is enabled and visible. An optional opacity controller pauses it when opacity reaches zero and
 * resumes it when opacity rises above zero.
 */
using UnityEngine;
using System.Collections;

public class PositionPulse : MonoBehaviour, IPPOpacityControllable {

  public Transform target;
  public Vector3 offset;
  public float period;
  public EasingType easing;
  public PPOpacityController opacityController;

  private float _elapsed;
  private bool _originSet;
  private Vector3 _origin;
  private EasingFunc _easing;
  private bool _animating;
  private bool _visible = true;

  /// <summary>
  /// Acts only on a change of visibility; resuming also requires the object to still exist and be
  /// active, since a coroutine cannot start on an inactive object.
  /// </summary>
  void IPPOpacityControllable.ControllerOpacityChanged(float value) {
    var visible = value > 0f;
    if (visible == _visible)
      return;
    _visible = visible;
    if (_visible) {
      // Resume
      if (this && gameObject.activeInHierarchy && !_animating) {
        _animating = true;
        StartCoroutine("Animate");
      }
    }
    else if (_animating) {
      // Hide. Stop animating so other components could move this object
      _animating = false;
      StopCoroutine("Animate");
    }
  }

  /// <summary>
  /// Setting origin before Start stops Start from capturing the target's current local position as
  /// the origin.
  /// </summary>
  public Vector3 origin {
    get { return _originSet ? _origin : target.localPosition; }
    set {
      _origin = value;
      _originSet = true;
    }
  }

  public void Refresh() {
    // With period 2 and 3 seconds elapsed, PingPong gives 1 and t is 0.5, halfway along offset
    // before easing.
    var t = Mathf.PingPong(_elapsed, period) / period;
    if (_easing != null)
      t = _easing(0f, 1f, t);
    target.localPosition = _origin + t * offset;
  }

  private void Start() {
    _easing = Easings.easings[easing];
    if (!_originSet) {
      _origin = target.localPosition;
      _originSet = true;
    }
    if (opacityController)
      opacityController.Register(this);
    if (_visible && !_animating) {
      _animating = true;
      StartCoroutine("Animate");
    }
  }

  private void OnEnable() {
    if (_visible && !_animating) {
      _animating = true;
      StartCoroutine("Animate");
    }
  }

  private void OnDisable() {
    _animating = false;
    StopCoroutine("Animate");
  }

  private IEnumerator Animate() {
    while (true) {
      yield return null;
      _elapsed += Time.deltaTime;
      Refresh();
    }
  }

  private void OnDestroy() {
    if (opacityController)
      opacityController.Unregister(this);
  }

  private void OnDrawGizmosSelected() {
    Gizmos.color = Color.red;
    Gizmos.DrawLine(transform.position, transform.position + offset);
  }
}
