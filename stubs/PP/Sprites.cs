// Stand-in for the 2D framework's sprites (PPSprite, PPCroppedSprite, sprite bundles, animations and
// their cookies). Renders nothing: art is blank, a sprite is a name and a size. Animations play in
// time for real: a bundle gives each sprite or animation its frame count, fps, looping, size and
// frame events; a name the bundle does not know is a one-frame sprite.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One frame event of an animation.</summary>
[Serializable]
public class PPSpriteAnimationEventInfo
{
	public int frame;
	public string name;
}

/// <summary>A sprite or animation of a bundle: frames, speed, looping, size and frame events.</summary>
[Serializable]
public class PPSpriteAnimation
{
	public string name;
	public int frameCount = 1;
	/// <summary>Frames per second; 0 takes the bundle's.</summary>
	public float fps;
	public bool loop;
	/// <summary>Size in world units before the sprite's scale; zero takes the bundle's.</summary>
	public Vector2 size;
	public PPSpriteAnimationEventInfo[] events = new PPSpriteAnimationEventInfo[0];
}

/// <summary>A set of sprites and animations (no art; the host lists what it needs).</summary>
public class PPSpriteBundle : UnityEngine.Object
{
	public List<PPSpriteAnimation> animations = new List<PPSpriteAnimation>();
	/// <summary>Size of the sprites the bundle does not list, or lists with no size.</summary>
	public Vector2 defaultSize = new Vector2(1f, 1f);
	public float defaultFps = 20f;

	[NonSerialized] Dictionary<string, PPSpriteAnimation> _unknown;
	[NonSerialized] int _preloads;

	/// <summary>Lists a sprite or animation (for the host); returns it.</summary>
	public PPSpriteAnimation Add(string name, int frameCount, float fps, bool loop, params PPSpriteAnimationEventInfo[] events)
	{
		var animation = new PPSpriteAnimation { name = name, frameCount = Math.Max(1, frameCount), fps = fps, loop = loop, events = events ?? new PPSpriteAnimationEventInfo[0] };
		animations.Add(animation);
		return animation;
	}

	public bool Has(string name)
	{
		return !string.IsNullOrEmpty(name) && animations.Exists(a => a.name == name);
	}

	/// <summary>The listed animation, or a one-frame sprite of that name.</summary>
	public PPSpriteAnimation Get(string name)
	{
		var found = animations.Find(a => a.name == name);
		if (found != null) {
			return found;
		}
		if (_unknown == null) {
			_unknown = new Dictionary<string, PPSpriteAnimation>();
		}
		if (!_unknown.TryGetValue(name, out found)) {
			found = new PPSpriteAnimation { name = name };
			_unknown[name] = found;
		}
		return found;
	}

	public void Preload()
	{
		++_preloads;
	}

	public bool IsPreloadRequested()
	{
		return _preloads > 0;
	}

	public void RequireUnload()
	{
		_preloads = 0;
	}

	internal static PPSpriteAnimation Blank(string name)
	{
		return new PPSpriteAnimation { name = name };
	}
}

/// <summary>One play of an animation: finished when it ends or another play replaces it.</summary>
public class PPSpriteAnimationCookie
{
	readonly PPSprite _sprite;
	readonly List<string> _events = new List<string>();
	bool _finished;
	int _references;

	internal PPSpriteAnimationCookie(PPSprite sprite)
	{
		_sprite = sprite;
	}

	/// <summary>The frame events the sprite passed on its last step.</summary>
	public List<string> currentEvents {
		get { return _events; }
	}

	public bool isFinished {
		get { return _finished || _sprite == null; }
	}

	public PPSpriteAnimationCookie Retain()
	{
		++_references;
		return this;
	}

	public void Release()
	{
		if (_references > 0) {
			--_references;
		}
	}

	internal void Finish()
	{
		_finished = true;
	}
}

public class PPSprite : MonoBehaviour, IPPOpaque
{
	public PPSpriteBundle spriteBundle;
	/// <summary>Played at Start unless something was played before.</summary>
	public string startSprite;
	public Color startColor = Color.white;

	[SerializeField] float _opacity = 1f;
	[SerializeField] Vector2 _scale = new Vector2(1f, 1f);
	[SerializeField] Vector2 _offset;
	[SerializeField] Color _color = Color.white;
	[SerializeField] bool _colorSet;
	[SerializeField] PPOpacityController _opacityController;

	[NonSerialized] internal PPOpacityController _listedBy;
	[NonSerialized] bool _spriteStarted;
	[NonSerialized] string _spriteName;
	[NonSerialized] PPSpriteAnimation _animation;
	[NonSerialized] PPSpriteAnimationCookie _cookie;
	[NonSerialized] float _elapsed;
	[NonSerialized] int _step = -1;
	[NonSerialized] int _frame;
	[NonSerialized] float _fps;
	[NonSerialized] float _speed = 1f;
	[NonSerialized] bool _finished;
	[NonSerialized] Dictionary<string, Action<string, PPSprite>> _handlers;
	[NonSerialized] TimeController _time;
	[NonSerialized] Material _baseMaterial;

	/// <summary>The sprite or animation being shown (null: nothing).</summary>
	public string spriteName {
		get { return _spriteName; }
	}

	public PPSpriteAnimation currentAnimation {
		get { return _animation; }
	}

	public int currentFrame {
		get { return _frame; }
	}

	public float opacity {
		get { return _opacity; }
		set { _opacity = Mathf.Clamp01(value); }
	}

	/// <summary>The opacity seen: its own times its controller's.</summary>
	public float effectiveOpacity {
		get {
			var controller = _opacityController != null ? _opacityController : _listedBy;
			return controller != null ? _opacity * controller.effectiveOpacity : _opacity;
		}
	}

	public PPOpacityController opacityController {
		get { return _opacityController; }
		set { _opacityController = value; }
	}

	public Color color {
		get { return _colorSet ? _color : startColor; }
		set {
			_color = value;
			_colorSet = true;
		}
	}

	public Vector2 scale {
		get { return _scale; }
		set { _scale = value; }
	}

	public Vector2 offset {
		get { return _offset; }
		set { _offset = value; }
	}

	/// <summary>The clock the animations follow (the default time group unless set).</summary>
	public TimeController time {
		get {
			if (_time == null) {
				_time = TimeManager.current.GetController(0);
			}
			return _time;
		}
		set { _time = value; }
	}

	public Material baseMaterial {
		get {
			if (_baseMaterial == null) {
				_baseMaterial = new Material();
			}
			return _baseMaterial;
		}
	}

	public virtual void Start()
	{
		if (_spriteStarted) {
			return;
		}
		_spriteStarted = true;
		if (_spriteName == null && !string.IsNullOrEmpty(startSprite)) {
			Play(startSprite);
		}
	}

	void Update()
	{
		Step(time.dt);
	}

	void OnDestroy()
	{
		if (_cookie != null) {
			_cookie.Finish();
		}
	}

	/// <summary>Shows a sprite or starts an animation from its first frame; no name shows nothing (false).</summary>
	public bool Play(string sprite)
	{
		if (string.IsNullOrEmpty(sprite)) {
			ShowNothing();
			return false;
		}
		if (_cookie != null) {
			_cookie.Finish();
		}
		_spriteName = sprite;
		_animation = spriteBundle != null ? spriteBundle.Get(sprite) : PPSpriteBundle.Blank(sprite);
		_cookie = new PPSpriteAnimationCookie(this);
		_elapsed = 0f;
		_step = -1;
		_frame = 0;
		_fps = 0f;
		_speed = 1f;
		_finished = false;
		if (_handlers != null) {
			_handlers.Clear();
		}
		return true;
	}

	public bool HasSprite(string sprite)
	{
		return spriteBundle != null && spriteBundle.Has(sprite);
	}

	/// <summary>Another bundle; the shown name plays from it (no bundle shows nothing).</summary>
	public void ChangeBundle(PPSpriteBundle bundle)
	{
		spriteBundle = bundle;
		if (bundle == null) {
			ShowNothing();
		} else if (_spriteName != null) {
			Play(_spriteName);
		}
	}

	/// <summary>Ends the animation and keeps no sprite name.</summary>
	void ShowNothing()
	{
		if (_cookie != null) {
			_cookie.Finish();
		}
		_spriteName = null;
		_animation = null;
		_cookie = null;
	}

	public void Preload()
	{
		if (spriteBundle != null) {
			spriteBundle.Preload();
		}
	}

	/// <summary>The play of the current animation (null before anything plays).</summary>
	public PPSpriteAnimationCookie GetCookie()
	{
		return _cookie;
	}

	/// <summary>Calls the handler when the current animation reaches that frame event ("@finished": its end).</summary>
	public void Event(string name, Action<string, PPSprite> handler)
	{
		if (string.IsNullOrEmpty(name) || handler == null) {
			return;
		}
		if (_handlers == null) {
			_handlers = new Dictionary<string, Action<string, PPSprite>>();
		}
		Action<string, PPSprite> existing;
		_handlers[name] = _handlers.TryGetValue(name, out existing) ? existing + handler : handler;
	}

	/// <summary>Sets the frame rate of the current animation.</summary>
	public void Fps(float fps)
	{
		_fps = fps;
	}

	/// <summary>Sets the speed factor of the current animation.</summary>
	public void Speed(float speed)
	{
		_speed = speed;
	}

	public float GetTimePerFrame()
	{
		float rate = currentFps * _speed;
		return rate > 0f ? 1f / rate : 0f;
	}

	float currentFps {
		get {
			if (_fps > 0f) {
				return _fps;
			}
			if (_animation != null && _animation.fps > 0f) {
				return _animation.fps;
			}
			return spriteBundle != null && spriteBundle.defaultFps > 0f ? spriteBundle.defaultFps : 20f;
		}
	}

	/// <summary>The sprite's area in local units, centred on its offset (the bundle's size, else 1x1, times scale).</summary>
	public Rect GetSpriteArea()
	{
		Vector2 size = new Vector2(1f, 1f);
		var name = _spriteName ?? startSprite;
		if (spriteBundle != null) {
			size = spriteBundle.defaultSize;
			var animation = string.IsNullOrEmpty(name) ? null : spriteBundle.animations.Find(a => a.name == name);
			if (animation != null && animation.size.x > 0f && animation.size.y > 0f) {
				size = animation.size;
			}
		}
		float w = Mathf.Abs(size.x * _scale.x), h = Mathf.Abs(size.y * _scale.y);
		return new Rect(_offset.x - w / 2f, _offset.y - h / 2f, w, h);
	}

	/// <summary>Moves the animation on by dt seconds (times its speed), raising the frame events it passes.</summary>
	void Step(float dt)
	{
		if (_cookie == null) {
			return;
		}
		_cookie.currentEvents.Clear();
		if (_finished || _animation == null) {
			return;
		}
		_elapsed += dt * _speed;
		int frames = Math.Max(1, _animation.frameCount);
		int step = Mathf.FloorToInt(_elapsed * currentFps);
		bool end = !_animation.loop && step >= frames;
		if (end) {
			step = frames - 1;
		}
		var cookie = _cookie;
		// At most a few loops of events a step, whatever dt is.
		int first = Math.Max(_step + 1, step - 4 * frames);
		for (int s = first; s <= step; ++s) {
			_frame = s % frames;
			_step = s;
			if (_animation.events != null) {
				foreach (var e in _animation.events) {
					if (e != null && e.frame == _frame) {
						cookie.currentEvents.Add(e.name);
						Raise(e.name);
						if (cookie != _cookie) {
							return;
						}
					}
				}
			}
		}
		if (end) {
			_finished = true;
			cookie.Finish();
			Raise("@finished");
		}
	}

	void Raise(string name)
	{
		Action<string, PPSprite> handler;
		if (_handlers == null || !_handlers.TryGetValue(name, out handler)) {
			return;
		}
		try {
			handler(name, this);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}
}

/// <summary>A sprite cut down by `crop` (pixels off each side); width and height are the uncut size.</summary>
public class PPCroppedSprite : PPSprite
{
	public RectOffset crop = new RectOffset();

	public float width {
		get { return GetSpriteArea().width; }
	}

	public float height {
		get { return GetSpriteArea().height; }
	}

	public override void Start()
	{
		base.Start();
		UpdateCrop();
	}

	/// <summary>Takes the crop in (nothing is drawn, so only the values count).</summary>
	public void UpdateCrop()
	{
		if (crop == null) {
			crop = new RectOffset();
		}
	}
}
