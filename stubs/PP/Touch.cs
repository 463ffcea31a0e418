// Stand-in for the 2D framework's touch system (PPTouchManager, touch layers, touch infos).
// Renders nothing, but routes touches for real: each frame the manager reads UnityEngine.Input and
// hands every new finger to the topmost button or touch layer whose area holds it (the ground layer
// gets what no UI takes). This is the only way a tap reaches the game.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a touch is doing, as seen by one holder. Several names are one value, because the game's
/// scripts name the same moment in different words:
/// Began/Pressed/Physical/Down: the frame the finger went down;
/// Active/Captured/Move: held on later frames;
/// Taken/Released/Release: ended and taken by whoever holds it;
/// Missed/Cancelled/Cancel: ended with nobody holding it, cancelled, or held exclusively by another.
/// A touch always shows Began for one frame and Active for at least one more before it ends.
/// </summary>
public enum PPTouchState
{
	Activating = 0,
	Began = 1,
	Pressed = 1,
	Physical = 1,
	Down = 1,
	Active = 2,
	Captured = 2,
	Move = 2,
	Taken = 3,
	Released = 3,
	Release = 3,
	Missed = 4,
	Cancelled = 4,
	Cancel = 4,
}

/// <summary>One finger on the screen, shared by every PPTouchInfo that looks at it.</summary>
internal sealed class PPTouch
{
	public int fingerId;
	public Vector2 screenOrigin;
	public Vector2 screenPosition;
	public Vector2 worldOrigin;
	public Camera camera;
	public int beganFrame;
	public bool inputEnded;
	public bool ended;
	public int endedFrame;
	public bool cancelled;
	public bool takenAtEnd;
	public PPTouchInfo exclusive;
	public PPTouchInfo view;
	public PPTouchLayer layer;
	public PPButtonBase button;
	public readonly List<PPTouchInfo> handles = new List<PPTouchInfo>();

	public Camera GetCamera()
	{
		if (camera == null) {
			camera = layer != null ? layer.camera : Camera.main;
		}
		return camera;
	}

	public Vector2 ToWorld(Vector2 screen)
	{
		var cam = GetCamera();
		return cam == null ? screen : (Vector2)cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
	}

	public bool IsHeldExclusively {
		get { return exclusive != null && !exclusive._released; }
	}
}

/// <summary>
/// A look at one touch. The touch layer's Touches hold one per finger; Retain gives the caller its
/// own, which keeps seeing the touch until it is released.
/// </summary>
public class PPTouchInfo
{
	internal readonly PPTouch _touch;
	readonly bool _retained;
	internal bool _released;

	internal PPTouchInfo(PPTouch touch, bool retained)
	{
		_touch = touch;
		_retained = retained;
	}

	public PPTouchState State {
		get {
			PPTouchManager.Refresh();
			var t = _touch;
			if (t.cancelled || _released || (t.IsHeldExclusively && t.exclusive != this)) {
				return PPTouchState.Missed;
			}
			if (t.ended) {
				return _retained || t.takenAtEnd ? PPTouchState.Taken : PPTouchState.Missed;
			}
			return Time.frameCount == t.beganFrame ? PPTouchState.Began : PPTouchState.Active;
		}
	}

	/// <summary>World point where the finger went down.</summary>
	public Vector2 Origin {
		get { return _touch.worldOrigin; }
	}

	/// <summary>World point of the finger now, through the camera of the layer that got it.</summary>
	public Vector2 Position {
		get {
			PPTouchManager.Refresh();
			return _touch.ToWorld(_touch.screenPosition);
		}
	}

	public Vector2 ScreenOrigin {
		get { return _touch.screenOrigin; }
	}

	public Vector2 ScreenPosition {
		get {
			PPTouchManager.Refresh();
			return _touch.screenPosition;
		}
	}

	public bool IsExclusive {
		get { return _touch.exclusive == this && !_released; }
	}

	/// <summary>Someone holds this touch exclusively.</summary>
	public bool IsRetainedExclusive {
		get { return _touch.IsHeldExclusively; }
	}

	public PPTouchInfo Retain()
	{
		var info = new PPTouchInfo(_touch, true);
		_touch.handles.Add(info);
		return info;
	}

	public void Release()
	{
		if (!_retained || _released) {
			return;
		}
		_released = true;
		_touch.handles.Remove(this);
	}

	/// <summary>Makes this holder the only one; the others see the touch as cancelled.</summary>
	public bool UpgradeToExclusive()
	{
		var t = _touch;
		if (_released || t.cancelled || t.ended) {
			return false;
		}
		if (t.IsHeldExclusively && t.exclusive != this) {
			return false;
		}
		t.exclusive = this;
		return true;
	}

	/// <summary>Nobody gets this touch any more: holders see it cancelled, a button does not fire.</summary>
	public void Cancel()
	{
		_touch.cancelled = true;
	}
}

/// <summary>The touches that a layer received (the ground, or a TouchLayerArea).</summary>
public class PPTouchLayer
{
	internal readonly List<PPTouchInfo> _touches = new List<PPTouchInfo>();
	readonly TouchLayerArea _area;
	readonly TouchesCollection _collection;
	internal PPTouchInfo _hover;

	internal PPTouchLayer(TouchLayerArea area)
	{
		_area = area;
		_collection = new TouchesCollection(this);
	}

	/// <summary>The camera that shows the layer: for an area, the deepest camera that renders its object; else the main camera.</summary>
	public Camera camera {
		get {
			if (_area != null) {
				var cam = PPTouchManager.CameraFor(_area.gameObject);
				if (cam != null) {
					return cam;
				}
			}
			return Camera.main;
		}
	}

	/// <summary>The last touch that came to this layer (its state tells whether it still goes on).</summary>
	public PPTouchInfo Hover {
		get {
			PPTouchManager.Refresh();
			return _hover;
		}
	}

	public TouchesCollection Touches {
		get {
			PPTouchManager.Refresh();
			return _collection;
		}
	}

	public class TouchesCollection : IEnumerable<PPTouchInfo>
	{
		readonly PPTouchLayer _layer;

		internal TouchesCollection(PPTouchLayer layer)
		{
			_layer = layer;
		}

		public int Count {
			get { return _layer._touches.Count; }
		}

		public PPTouchInfo this[int index] {
			get { return _layer._touches[index]; }
		}

		public IEnumerator<PPTouchInfo> GetEnumerator()
		{
			return ((IEnumerable<PPTouchInfo>)_layer._touches.ToArray()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

/// <summary>
/// A touch layer with an area: touches that fall in it (and on no button above it) go to its layer
/// instead of the layers and the ground below. A full-screen one takes every touch of its camera.
/// </summary>
public class TouchLayerArea : MonoBehaviour
{
	[SerializeField] bool _fullScreen;
	[SerializeField] Rect _touchArea;

	[NonSerialized] PPTouchLayer _layer;
	[NonSerialized] internal readonly int _order;

	static int _nextOrder;
	static readonly List<TouchLayerArea> _all = new List<TouchLayerArea>();

	public TouchLayerArea()
	{
		_order = ++_nextOrder;
		_all.Add(this);
	}

	public bool FullScreen {
		get { return _fullScreen; }
		set { _fullScreen = value; }
	}

	/// <summary>The area in the object's local units (centred on its position).</summary>
	public Rect TouchArea {
		get { return _touchArea; }
		set { _touchArea = value; }
	}

	public PPTouchLayer Layer {
		get {
			if (_layer == null) {
				_layer = new PPTouchLayer(this);
			}
			return _layer;
		}
	}

	internal bool IsLive {
		get { return PPTouchManager.InScene(this); }
	}

	internal bool Contains(Vector2 world)
	{
		if (_fullScreen) {
			return true;
		}
		return PPTouchManager.ToWorldRect(transform, _touchArea).Contains(world);
	}

	/// <summary>Live areas, oldest first.</summary>
	internal static List<TouchLayerArea> Live()
	{
		_all.RemoveAll(a => ReferenceEquals(a, null) || a == null);
		return _all.FindAll(a => a.IsLive);
	}
}

/// <summary>
/// Reads the fingers from UnityEngine.Input once a frame (in its Update, or earlier when someone
/// asks for touches or button taps) and routes each new one to the topmost button or layer.
/// </summary>
public class PPTouchManager : AutoSingletonBehaviour<PPTouchManager>
{
	[NonSerialized] PPTouchLayer _groundLayer;
	[NonSerialized] readonly List<PPTouchLayer> _layers = new List<PPTouchLayer>();
	[NonSerialized] readonly List<PPTouch> _touches = new List<PPTouch>();
	[NonSerialized] int _refreshedFrame = -1;

	/// <summary>Gets what no UI takes: the battle field, the map.</summary>
	public PPTouchLayer groundLayer {
		get {
			if (_groundLayer == null) {
				_groundLayer = new PPTouchLayer(null);
			}
			return _groundLayer;
		}
	}

	/// <summary>The ground layer, then the live area layers from the bottom up.</summary>
	public List<PPTouchLayer> layers {
		get {
			RefreshTouches();
			_layers.Clear();
			_layers.Add(groundLayer);
			foreach (var area in TouchLayerArea.Live()) {
				_layers.Add(area.Layer);
			}
			return _layers;
		}
	}

	protected override void DoAwake()
	{
		// The graphics core is always there beside the touches (it configures the cameras).
		var core = PPGraphicsCore.current;
	}

	void Update()
	{
		RefreshTouches();
	}

	/// <summary>Takes this frame's input if nobody has yet (so the order of the Updates does not matter).</summary>
	internal static void Refresh()
	{
		current.RefreshTouches();
	}

	/// <summary>Takes this frame's input, once a frame.</summary>
	public void RefreshTouches()
	{
		if (_refreshedFrame == Time.frameCount) {
			return;
		}
		_refreshedFrame = Time.frameCount;
		int frame = Time.frameCount;

		// Touches that ended on an earlier frame leave their layer.
		for (int i = _touches.Count - 1; i >= 0; --i) {
			var t = _touches[i];
			if (t.ended && t.endedFrame < frame) {
				if (t.layer != null) {
					t.layer._touches.Remove(t.view);
				}
				_touches.RemoveAt(i);
			}
		}

		var seen = new HashSet<PPTouch>();
		for (int i = 0; i < Input.touchCount; ++i) {
			var input = Input.GetTouch(i);
			var t = _touches.Find(x => x.fingerId == input.fingerId && !x.ended);
			if (input.phase == TouchPhase.Began || t == null) {
				if (input.phase == TouchPhase.Ended || input.phase == TouchPhase.Canceled) {
					if (t == null) {
						continue;
					}
				} else {
					if (t != null) {
						End(t, frame);
					}
					t = Begin(input.fingerId, input.position, frame);
				}
			}
			seen.Add(t);
			if (!t.inputEnded) {
				t.screenPosition = input.position;
				if (input.phase == TouchPhase.Ended) {
					t.inputEnded = true;
				} else if (input.phase == TouchPhase.Canceled) {
					t.inputEnded = true;
					t.cancelled = true;
				}
			}
		}
		foreach (var t in _touches) {
			if (!t.ended && !seen.Contains(t)) {
				t.inputEnded = true;
			}
		}
		// A touch shows Began one frame and Active at least one more before it ends.
		foreach (var t in _touches.ToArray()) {
			if (!t.ended && t.inputEnded && frame >= t.beganFrame + 2) {
				End(t, frame);
			}
		}
	}

	PPTouch Begin(int fingerId, Vector2 screen, int frame)
	{
		var t = new PPTouch {
			fingerId = fingerId,
			screenOrigin = screen,
			screenPosition = screen,
			beganFrame = frame,
		};
		t.view = new PPTouchInfo(t, false);
		_touches.Add(t);
		Route(t);
		t.worldOrigin = t.ToWorld(screen);
		return t;
	}

	void End(PPTouch t, int frame)
	{
		t.ended = true;
		t.endedFrame = frame;
		t.takenAtEnd = !t.cancelled && (t.handles.Count > 0 || t.IsHeldExclusively || t.button != null);
		if (t.button != null) {
			var button = t.button;
			t.button = null;
			if (button != null) {
				button.TouchEnded(t);
			}
		}
	}

	// Routing

	struct Hit
	{
		public PPButtonBase button;
		public TouchLayerArea area;
		public Camera camera;
		public float z;
		public int order;
	}

	void Route(PPTouch t)
	{
		var cameras = Camera.allCameras;
		Hit? best = null;
		foreach (var button in PPButtonBase.Live()) {
			if (!button.ReceivesInput) {
				continue;
			}
			var cam = CameraFor(button.gameObject, cameras);
			if (cam == null || !button.HitTest(cam.ScreenToWorldPoint(new Vector3(t.screenPosition.x, t.screenPosition.y, 0f)))) {
				continue;
			}
			var hit = new Hit { button = button, camera = cam, z = button.transform.position.z, order = button._order };
			if (best == null || IsAbove(hit, best.Value)) {
				best = hit;
			}
		}
		foreach (var area in TouchLayerArea.Live()) {
			var cam = CameraFor(area.gameObject, cameras);
			if (cam == null || !area.Contains(cam.ScreenToWorldPoint(new Vector3(t.screenPosition.x, t.screenPosition.y, 0f)))) {
				continue;
			}
			var hit = new Hit { area = area, camera = cam, z = area.transform.position.z, order = area._order };
			if (best == null || IsAbove(hit, best.Value)) {
				best = hit;
			}
		}
		if (best != null && best.Value.button != null) {
			t.camera = best.Value.camera;
			t.button = best.Value.button;
			t.button.TouchBegan(t);
			return;
		}
		t.layer = best != null ? best.Value.area.Layer : groundLayer;
		t.camera = best != null ? best.Value.camera : groundLayer.camera;
		t.layer._touches.Add(t.view);
		t.layer._hover = t.view;
	}

	/// <summary>
	/// Whether a is drawn over b: a deeper camera first, then a button inside a layer area over that
	/// area, then the nearer z, then buttons over areas, then the newer one.
	/// </summary>
	static bool IsAbove(Hit a, Hit b)
	{
		if (a.camera.depth != b.camera.depth) {
			return a.camera.depth > b.camera.depth;
		}
		if (a.button != null && b.area != null && IsUnder(a.button.transform, b.area.transform)) {
			return true;
		}
		if (b.button != null && a.area != null && IsUnder(b.button.transform, a.area.transform)) {
			return false;
		}
		if (Mathf.Abs(a.z - b.z) > 1e-4f) {
			return a.z < b.z;
		}
		if ((a.button != null) != (b.button != null)) {
			return a.button != null;
		}
		return a.order > b.order;
	}

	/// <summary>Active and enabled in a running scene (not a prefab asset).</summary>
	internal static bool InScene(Behaviour b)
	{
		return b != null && b.isActiveAndEnabled && !b.gameObject.isAsset;
	}

	static bool IsUnder(Transform t, Transform ancestor)
	{
		for (; t != null; t = t.parent) {
			if (t == ancestor) {
				return true;
			}
		}
		return false;
	}

	// Helpers (also for the host, which taps objects through Input)

	/// <summary>The deepest enabled camera that renders the object's layer, else the main camera.</summary>
	public static Camera CameraFor(GameObject go)
	{
		return CameraFor(go, Camera.allCameras);
	}

	static Camera CameraFor(GameObject go, Camera[] cameras)
	{
		Camera found = null;
		foreach (var cam in cameras) {
			if ((cam.cullingMask & (1 << go.layer)) != 0 && (found == null || cam.depth >= found.depth)) {
				found = cam;
			}
		}
		return found != null ? found : Camera.main;
	}

	/// <summary>A rect in a transform's local units, in world units.</summary>
	public static Rect ToWorldRect(Transform t, Rect local)
	{
		Vector3 p = t.position;
		Vector3 s = t.lossyScale;
		float x1 = p.x + local.xMin * s.x, x2 = p.x + local.xMax * s.x;
		float y1 = p.y + local.yMin * s.y, y2 = p.y + local.yMax * s.y;
		return new Rect(Mathf.Min(x1, x2), Mathf.Min(y1, y2), Mathf.Abs(x2 - x1), Mathf.Abs(y2 - y1));
	}

	/// <summary>
	/// The screen point (pixels) at the centre of what an object shows for touches: a button's area,
	/// a touch layer's area, a sprite, else its position. False when the object is missing.
	/// </summary>
	public static bool GetTapPoint(GameObject go, out Vector2 screenPoint)
	{
		screenPoint = Vector2.zero;
		if (go == null) {
			return false;
		}
		var cam = CameraFor(go);
		Vector2 world = go.transform.position;
		var button = go.GetComponent<PPButtonBase>();
		var area = go.GetComponent<TouchLayerArea>();
		var sprite = go.GetComponent<PPSprite>();
		if (button != null) {
			world = button.GetWorldArea().center;
		} else if (area != null && !area.FullScreen) {
			world = ToWorldRect(go.transform, area.TouchArea).center;
		} else if (area != null && cam != null) {
			world = cam.transform.position;
		} else if (sprite != null) {
			world = ToWorldRect(go.transform, sprite.GetSpriteArea()).center;
		}
		if (cam == null) {
			screenPoint = world;
			return true;
		}
		screenPoint = cam.WorldToScreenPoint(new Vector3(world.x, world.y, 0f));
		return true;
	}

	/// <summary>The screen point (pixels) of a world point on the ground layer's camera.</summary>
	public static Vector2 GroundToScreen(Vector2 world)
	{
		var cam = current.groundLayer.camera;
		return cam == null ? world : (Vector2)cam.WorldToScreenPoint(new Vector3(world.x, world.y, 0f));
	}
}
