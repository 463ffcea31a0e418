/*
 * Each frame drives a component's opacity between startValue and stopValue by ping-ponging elapsed
 * time over period and shaping it with the chosen easing.
 */
using UnityEngine;

public class OpacityPulse : MonoBehaviour {

  public Component opaque;
  public float startValue;
  public float stopValue;
  public float period = 0f;
  public EasingType easing;
  
  private IPPOpaque _opaque;
  private float _elapsed;
  private EasingFunc _easing;


  // Use this for initialization
  void Start () {
    // An explicit cast, so a component that does not implement IPPOpaque throws here at Start.
    _opaque = (IPPOpaque)opaque;
    _easing = Easings.easings[easing];
  }
  
  // Update is called once per frame
  void Update () {
    _elapsed += Time.deltaTime;
    var t = Mathf.PingPong(_elapsed, period) / period;
    _opaque.opacity = _easing(startValue, stopValue, t);
  }
}
