/*
 * Scrolls the orthographic world camera over a map of the given size: a ground-layer drag moves it
 * directly, MoveTo glides to a point with cubic easing, Focus jumps, and Shake wobbles it
 * horizontally. Every move goes through AdjustCamera, which rounds and clamps the position to the
 * bounds computed in Start; during a shake, moves update the shake origin instead of the camera.
 * Start must run before the other methods, since it caches the camera transform and bounds, and
 * SetLimit can later widen the right bound.
 */
using Braveland.GameData;
using LitJson;
using RalteNex;
using System.Collections;
using UnityEngine;

public class WorldMapView : SingletonBehaviour<WorldMapView>
{
    public bool limitVisibleArea = true;
    public float nodeVisibleRadius = 350.0f;
    public Vector2 size;
    public float scrollSpeed;
    public float scrollRadius;
    public Camera worldCamera;

    private Vector2 _cameraMin;
    private Vector2 _cameraMax;
    private float _camWidth2;
    private Transform _cameraTransform;
    private PPTouchLayer _touchLayer;
    private PPTouchInfo _currentTouch;
    private Vector3 _previousScreenPos;
    private bool _started;

    private bool _move;
    private Vector2 _moveDirection;
    private float _moveDistance;
    private float _movedDistance;
    private float _movePrevious;
    private Vector3 _shakeOrigin;
    private IEnumerator _shakeCoroutine;
    private WorldMap _map;

    public void Focus(Vector2 point)
    {
        _move = false;
        // Shifts by the gap to the camera centre so point becomes the new centre, cancelling any
        // glide.
        AdjustCamera(point - (Vector2)_cameraTransform.position);
    }

    public void MoveTo(Vector2 point, bool force)
    {
        // An ongoing drag wins over a non-forced move; a forced one releases the touch first.
        if (_currentTouch != null)
        {
            if (!force)
                return;
            _currentTouch.Release();
            _currentTouch = null;
        }
        point.x = Mathf.Clamp(point.x, _cameraMin.x, _cameraMax.x);
        point.y = Mathf.Clamp(point.y, _cameraMin.y, _cameraMax.y);
        _moveDistance = Utilities.Normalize(point - (Vector2)_cameraTransform.position, out _moveDirection);
        // A target within float.Epsilon of the camera starts no glide, so DoMove never divides by
        // zero.
        if (_moveDistance > float.Epsilon)
        {
            _movedDistance = 0;
            _movePrevious = 0;
            _move = true;
        }
    }

    public float GetZForY(float y)
    {
        // Maps y to z from 50 at y = 0 to 40 at y = -size.y, e.g. size.y 1000 and y -500 give 45;
        // Lerp clamps, so points above 0 stay at 50.
        return Mathf.Lerp(50, 40, -y / size.y);
    }

    #region Unity messages

    public void Start()
    {
        if (_started)
            return;
        _started = true;

        _map = SingletonBehaviour<WorldMap>.current;

        var position = transform.position;

        _touchLayer = AutoSingletonBehaviour<PPTouchManager>.current.groundLayer;
        _cameraTransform = worldCamera.transform;
        float camHeight = 2 * worldCamera.orthographicSize;
        _camWidth2 = (camHeight / 2 * worldCamera.aspect);

        _cameraMin.x = position.x + _camWidth2;
        // With the limit, only nodeVisibleRadius units of width are reachable at first, e.g.
        // position.x 0, half width 480, radius 350: min and max are both 480, so there is no
        // horizontal scroll until SetLimit widens it.
        _cameraMax.x = !limitVisibleArea ?
            _cameraMin.x + Mathf.Max(2 * _camWidth2, size.x) - 2 * _camWidth2 :
            _cameraMin.x + Mathf.Max(2 * _camWidth2, Mathf.Min(size.x, nodeVisibleRadius)) - 2 * _camWidth2;
        // The map extends downward from position.y: the highest centre is half a screen below it
        // and the lowest is size.y - camHeight further down.
        _cameraMax.y = position.y - camHeight / 2;
        _cameraMin.y = _cameraMax.y - size.y + camHeight;
    }

    private void AdjustCamera(Vector2 shift)
    {
        // During a shake, shifts move the shake origin so the shake ends at the new spot.
        Vector3 position = (_shakeCoroutine == null) ? _cameraTransform.position : _shakeOrigin;
        // Rounds to whole units before clamping.
        position.x = Mathf.Clamp(Mathf.Round(position.x + shift.x), _cameraMin.x, _cameraMax.x);
        position.y = Mathf.Clamp(Mathf.Round(position.y + shift.y), _cameraMin.y, _cameraMax.y);
        if (_shakeCoroutine != null)
            _shakeOrigin = position;
        else
            _cameraTransform.position = position;
    }

    void Update()
    {
        // Refresh touch info
        AutoSingletonBehaviour<PPTouchManager>.current.RefreshTouches();

        Vector3 delta;

        // Check if there is ongoing touch
        if (_currentTouch != null)
        {
            if (!_map.mapViewEnabled || _currentTouch.State == PPTouchState.Release || _currentTouch.State == PPTouchState.Cancel)
            {
                _currentTouch.Release();
                _currentTouch = null;
            }
            else if (_currentTouch.State == PPTouchState.Move)
            {
                if (!_currentTouch.IsExclusive)
                {
                    // A drag beyond 32 screen pixels (32² = 1024) claims the touch exclusively.
                    if ((_currentTouch.ScreenPosition - _currentTouch.ScreenOrigin).sqrMagnitude >= 1024f)
                        _currentTouch.UpgradeToExclusive();
                }
                // Previous position minus current position in world units, so the camera moves
                // against the finger's motion.
                delta = (Vector3)_touchLayer.camera.ScreenToWorldPoint(_previousScreenPos) - (Vector3)_currentTouch.Position;
                _previousScreenPos = _currentTouch.ScreenPosition;
                AdjustCamera(delta);
            }
        }

        if (_map.mapViewEnabled && _currentTouch == null)
        {
            // Only the first Down touch is taken, and it cancels any glide.
            foreach (var t in _touchLayer.Touches)
            {
                if (t.State == PPTouchState.Down)
                {
                    _currentTouch = t.Retain();
                    _move = false;
                    _previousScreenPos = t.ScreenPosition;
                    break;
                }
            }
        }

        if (_move)
            DoMove();
    }

    private void DoMove()
    {
        // Progress runs at 120 units per second, e.g. a 240-unit glide takes 2 s; easing only
        // reshapes speed within that time.
        _movedDistance += Time.deltaTime * 120;
        if (_movedDistance >= _moveDistance)
        {
            _movedDistance = _moveDistance;
            _move = false;
        }
        var l = Easings.easeInOutCubic(0, _moveDistance, _movedDistance / _moveDistance);
        // Only the eased step since last frame is applied, as a shift through AdjustCamera's
        // clamping.
        var dl = l - _movePrevious;
        _movePrevious = l;
        AdjustCamera(dl * _moveDirection);
    }

    public void SetLimit(float maxX)
    {
        if (!limitVisibleArea)
            return;
        // The right bound only grows, e.g. half width 480, maxX 1000, radius 350, size.x 3000: w =
        // 1350 and a = min.x + 390.
        float w = Mathf.Max(2 * _camWidth2, Mathf.Min(size.x, maxX + nodeVisibleRadius));
        float a = _cameraMin.x + w - 2 * _camWidth2;
        if (a > _cameraMax.x)
        {
            _cameraMax.x = a;
            // A zero shift re-clamps the camera against the new bounds.
            AdjustCamera(Vector2.zero);
        }
    }
    #endregion

    #region Shake

    private IEnumerator ShakeCoroutine(float intensity, float intensityDecay)
    {
        _shakeOrigin = _cameraTransform.position;
        Vector3 pos = _shakeOrigin;
        float dx = 0.0f;
        float time = 0.0f;
        while (intensity > 0)
        {
            // A horizontal 12.5 Hz sine whose amplitude drops by intensityDecay per second, e.g.
            // intensity 10 and decay 20 end after 0.5 s.
            dx = intensity * Mathf.Sin(2 * Mathf.PI * 12.5f * time);
            pos.x = Mathf.Clamp(_shakeOrigin.x + dx, _cameraMin.x, _cameraMax.x);
            _cameraTransform.position = pos;
            intensity -= Time.deltaTime * intensityDecay;
            time += Time.deltaTime;
            yield return null;
        }
        // Returns to the origin, which AdjustCamera may have moved during the shake.
        _cameraTransform.position = _shakeOrigin;
        _shakeCoroutine = null;
    }

    public void Shake(float intensity, float intensityDecay)
    {
        // Ending the old shake first restores its origin, so the new one starts from rest.
        StopShake();
        StartCoroutine(_shakeCoroutine = ShakeCoroutine(intensity, intensityDecay));
    }

    public void StopShake()
    {
        if (_shakeCoroutine != null)
        {
            StopCoroutine(_shakeCoroutine);
            _shakeCoroutine = null;
            _cameraTransform.position = _shakeOrigin;
        }
    }

    #endregion
}
