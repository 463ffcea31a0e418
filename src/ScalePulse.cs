/*
 * Each frame ping-pongs elapsed time over period, eases it, and interpolates the target's local
 * scale from its origin to targetScale. The origin is captured in Start unless it was set earlier.
 */
using UnityEngine;

public class ScalePulse : MonoBehaviour {

  public Transform target;
  public Vector3 targetScale = Vector3.one;
  public float period;
  public EasingType easing;
  
  private float _elapsed;
  private bool _originSet;
  private Vector3 _origin;
  private EasingFunc _easing;

  public Vector3 origin {
    get { return _originSet ? _origin : target.localScale; }
    set {
      _origin = value;
      _originSet = true;
    }
  }

  public void Refresh() {
    var t = Mathf.PingPong(_elapsed, period) / period;
    if (_easing != null)
      t = _easing(0f, 1f, t);
    // With t 0.5, origin (1,1,1) and targetScale (2,2,2) give (1.5,1.5,1.5).
    target.localScale = Vector3.Lerp(_origin, targetScale, t);
  }

  private void Start() {
    _easing = Easings.easings[easing];
    if (!_originSet) {
      _origin = target.localScale;
      _originSet = true;
    }
  }

  private void Update() {
    _elapsed += Time.deltaTime;
    Refresh();
  }
}
