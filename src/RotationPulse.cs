/*
 * Swings a target's local rotation about z between angleFrom and angleTo on top of its origin
 * rotation, ping-ponging over period with the chosen easing. A coroutine advances time while the
 * component is enabled and visible. An optional opacity controller stops it at zero opacity and
 * restarts it above zero.
 */
using UnityEngine;

public class RotationPulse : MonoBehaviour, IPPOpacityControllable {

  public Transform target;
  public float angleFrom;
  public float angleTo;
  public float period;
  public EasingType easing;
  public PPOpacityController opacityController;

  private float _elapsed;
  private bool _originSet;
  private Quaternion _origin;
  private EasingFunc _easing;
  private bool _animating;
  private bool _visible = true;

  /// <summary>
  /// Only a change of visibility acts; resuming also needs the object alive and active, because a
  /// coroutine cannot start on an inactive object.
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
  /// Assigning origin before Start keeps Start from capturing the target's current local rotation.
  /// </summary>
  public Quaternion origin {
    get { return _originSet ? _origin : target.localRotation; }
    set {
      _origin = value;
      _originSet = true;
    }
  }

  public void Refresh() {
    var t = Mathf.PingPong(_elapsed, period) / period;
    if (_easing != null)
      t = _easing(0f, 1f, t);
    // LerpAngle takes the short way round: angleFrom 350, angleTo 10 and t 0.5 give 360, the same
    // as 0, rather than 180.
    target.localRotation = _origin * Quaternion.Euler(0f, 0f, Mathf.LerpAngle(angleFrom, angleTo, t));
  }

  /// <summary>
  /// Caches the easing, fixes the origin, and registers with the controller so visibility callbacks
  /// arrive. It then starts the animation unless it is hidden or already running.
  /// </summary>
  private void Start() {
    _easing = Easings.easings[easing];
    if (!_originSet) {
      _origin = target.localRotation;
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

  private System.Collections.IEnumerator Animate() {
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
    // Each gizmo line is 10 units long and points at one end of the swing.
    var p = 10.0f * Vector3.up;
    Gizmos.DrawLine(transform.position, transform.position + Quaternion.Euler(0.0f, 0.0f, angleFrom) * p);
    Gizmos.DrawLine(transform.position, transform.position + Quaternion.Euler(0.0f, 0.0f, angleTo) * p);
  }
}
