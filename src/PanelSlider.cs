/*
 * Turns a horizontal drag inside a rectangular area into slide callbacks. Touches that start
 * inside the area are retained as candidates. The first candidate whose horizontal travel passes
 * grabOffset is offered to onStart. If accepted, it is upgraded to exclusive and becomes the
 * current touch, and all other candidates are released. While a touch is current, onOffset reports
 * its x travel each frame, and onStop fires when the touch ends or the component is disabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class PanelSlider : MonoBehaviour {

  /// <summary>
  /// Tested against touch position minus the position captured in OnEnable, so it does not follow
  /// the object if it moves while enabled.
  /// </summary>
  public Rect touchArea;

  // Info:      start from touch over slidable zone
  // Returns:   whether to start or release touch
  public Func<PanelSlider, bool> onStart;

  // Info:      touch finish/end/cancel
  // Arguments: current offest
  public Action<PanelSlider, float> onStop;

  // Info:      current offset
  // Arguments: current offest
  public Action<PanelSlider, float> onOffset;

  public float grabOffset = 25f;
  
  /// <summary>
  /// Resolved on first read: a TouchLayerArea on the same object wins, otherwise the touch
  /// manager's ground layer; later reads reuse the cached value.
  /// </summary>
  public PPTouchLayer touchLayer {
    get {
      if (_touchLayer == null) {
        var area = GetComponent<TouchLayerArea>();
        if (area != null) _touchLayer = area.Layer;
      }
      if (_touchLayer == null)
        _touchLayer = AutoSingletonBehaviour<PPTouchManager>.current.groundLayer;
      return _touchLayer;
    }
    set { _touchLayer = value; }
  }

  public bool grabbed {
    get { return _currentTouch != null; }
  }

  public float offset {
    get {
      return _currentTouch != null ? _currentTouch.Position.x - _currentTouch.Origin.x : 0f;
    }
  }

  private PPTouchLayer _touchLayer;
  private PPTouchInfo _currentTouch;
  private List<PPTouchInfo> _touches = new List<PPTouchInfo>(1);
  private Vector2 _center;
  
  
  /// <summary>
  /// Both checks run in one frame, so when the current touch ends it is cleared and new candidates
  /// are gathered in that same Update.
  /// </summary>
  private void Update() {
    if (_currentTouch != null)
      ProcessCurrentTouch();
    if (_currentTouch == null)
      ProcessTouches();
  }
  
  private void OnEnable() {
    _center = transform.position;
  }
  
  /// <summary>
  /// Reports the last offset to onStop before releasing, then releases every retained candidate so
  /// none stays held while inactive.
  /// </summary>
  private void OnDisable() {
    // Touch release
    if (_currentTouch != null) {
      if (onStop != null)
        onStop(this, _currentTouch.Position.x - _currentTouch.Origin.x);
      _currentTouch.Release();
      _currentTouch = null;
    }
    // Touch list release
    for (var i = _touches.Count - 1; i >= 0; --i)
      _touches[i].Release();
    _touches.Clear();
  }
  
  private void OnDestroy() {
    onStart = null;
    onStop = null;
    onOffset = null;
  }
  
  // Process current capturing touch
  private void ProcessCurrentTouch() {
    switch (_currentTouch.State) {
      case PPTouchState.Released:
      case PPTouchState.Cancelled:
        var final = _currentTouch.Position.x - _currentTouch.Origin.x;
        _currentTouch.Release();
        _currentTouch = null;
        // Notification
        if (onOffset != null) onOffset(this, final);
        if (onStop != null) onStop(this, final);
        break;
      case PPTouchState.Captured:
        if (onOffset != null) onOffset(this, _currentTouch.Position.x - _currentTouch.Origin.x);
        break;
    }
  }
  
  // Process touches looking for one to capture
  private void ProcessTouches() {
    // Current touches release
    for (var i = _touches.Count - 1; i >= 0; --i) {
      var touch = _touches[i];
      // Candidates that ended, or that another owner took exclusively, are released and dropped.
      if (touch.State == PPTouchState.Cancelled || touch.State == PPTouchState.Released || touch.IsRetainedExclusive) {
        touch.Release();
        _touches.RemoveAt(i);
      }
      else if (touch.State == PPTouchState.Captured) {
        var offset = touch.Position.x - touch.Origin.x;
        // With grabOffset 25, a touch moved 30 units left gives offset -30 and starts the slide;
        // vertical travel never counts.
        if (Mathf.Abs(offset) > grabOffset) {
          // Check move and upgrade
          var start = true;
          if (onStart != null)
            start = onStart(this);
          // Switch to capture last touch - others are released
          if (start) {
            touch.UpgradeToExclusive();
            _currentTouch = touch;
          }
          else
            touch.Release();
          _touches.RemoveAt(i);
          // At most one touch is decided per pass; the loop stops after the first that passes the
          // threshold, whether onStart accepted or refused it.
          break;
        }
      }
    }
    // Should start slide
    if (_currentTouch != null) {
      // Start slide. Release all other touches
      for (var i = _touches.Count - 1; i >= 0; --i)
        _touches[i].Release();
      _touches.Clear();
      // Notification
      if (onOffset != null) onOffset(this, _currentTouch.Position.x - _currentTouch.Origin.x);
    }
    else {
      // New touches
      for (var i = touchLayer.Touches.Count - 1; i >= 0; --i) {
        var touch = touchLayer.Touches[i];
        // Only touches in the Physical state that no one holds exclusively and that lie inside
        // touchArea are retained as candidates.
        if (touch.State == PPTouchState.Physical && !touch.IsRetainedExclusive && touchArea.Contains(touch.Position - _center))
          _touches.Add(touch.Retain());
      }
    }
  }
  private void OnDrawGizmosSelected() {
    Gizmos.color = Color.yellow;
    PPGizmos.DrawRect(touchArea, transform.position, Vector2.one);
  }
}
