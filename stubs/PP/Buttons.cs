// Stand-in for the 2D framework's buttons (PPButtonBase, PPSpriteButton, PPButton). Renders
// nothing; hit-tests for real: a finger that goes down on a button's area (TouchArea, else its
// sprite's area) and comes up on it calls Tap and raises fireAction for that one frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum PPButtonState
{
	Normal,
	Pressed,
	Disabled,
	Hover,
}

public class PPButtonBase : MonoBehaviour
{
	/// <summary>Called when the button is tapped.</summary>
	public Action<PPButtonBase> Tap;

	[SerializeField] bool _isEnabled = true;
	[SerializeField] bool _shouldReceiveInput = true;
	[SerializeField] string _tag;
	[SerializeField] int _index;
	[SerializeField] GameObject _objectReference;
	[SerializeField] Component _componentReference;
	[SerializeField] Rect _touchArea;

	[NonSerialized] int _fireFrame = -1;
	[NonSerialized] internal PPTouch _pressTouch;
	[NonSerialized] internal readonly int _order;

	static int _nextOrder;
	static readonly List<PPButtonBase> _all = new List<PPButtonBase>();

	public PPButtonBase()
	{
		_order = ++_nextOrder;
		_all.Add(this);
	}

	/// <summary>A disabled button shows its disabled state and ignores taps (they go to what lies below).</summary>
	public bool IsEnabled {
		get { return _isEnabled; }
		set {
			if (_isEnabled == value) {
				return;
			}
			_isEnabled = value;
			if (!value) {
				_pressTouch = null;
			}
			OnStateChanged();
		}
	}

	/// <summary>False lets taps pass through without changing how the button looks.</summary>
	public bool ShouldReceiveInput {
		get { return _shouldReceiveInput; }
		set { _shouldReceiveInput = value; }
	}

	public string Tag {
		get { return _tag; }
		set { _tag = value; }
	}

	public int Index {
		get { return _index; }
		set { _index = value; }
	}

	public GameObject ObjectReference {
		get { return _objectReference; }
		set { _objectReference = value; }
	}

	public Component ComponentReference {
		get { return _componentReference; }
		set { _componentReference = value; }
	}

	/// <summary>The tappable area in local units; an empty one means the sprite's area.</summary>
	public Rect TouchArea {
		get { return _touchArea; }
		set { _touchArea = value; }
	}

	/// <summary>The opacity controller on the button's object, else its sprite's.</summary>
	public PPOpacityController OpacityController {
		get {
			var controller = GetComponent<PPOpacityController>();
			if (controller != null) {
				return controller;
			}
			var sprite = GetVisualSprite();
			return sprite != null ? sprite.opacityController : null;
		}
	}

	/// <summary>True on the frame the button was tapped.</summary>
	public bool fireAction {
		get {
			PPTouchManager.current.RefreshTouches();
			return _fireFrame == Time.frameCount && this != null;
		}
	}

	/// <summary>Takes taps: live, enabled, receiving input and not faded out.</summary>
	public bool ReceivesInput {
		get {
			if (!PPTouchManager.InScene(this) || !_isEnabled || !_shouldReceiveInput) {
				return false;
			}
			// A button whose look is made fully transparent (a hidden help icon) lets taps pass.
			var sprite = GetVisualSprite();
			if (sprite != null && sprite.opacity <= 0f) {
				return false;
			}
			var controller = OpacityController;
			return controller == null || controller.effectiveOpacity > 0f;
		}
	}

	/// <summary>Whether a world point lies on the button's area.</summary>
	public bool HitTest(Vector2 world)
	{
		return GetWorldArea().Contains(world);
	}

	/// <summary>The button's area in world units.</summary>
	public Rect GetWorldArea()
	{
		Rect local;
		if (_touchArea.width != 0f && _touchArea.height != 0f) {
			local = _touchArea;
		} else {
			var sprite = GetVisualSprite();
			if (sprite != null) {
				var area = sprite.GetSpriteArea();
				// The sprite may sit on another object than the button.
				var offset = (Vector2)(sprite.transform.position - transform.position);
				local = new Rect(area.x + offset.x, area.y + offset.y, area.width, area.height);
			} else {
				local = new Rect(-0.5f, -0.5f, 1f, 1f);
			}
		}
		return PPTouchManager.ToWorldRect(transform, local);
	}

	internal virtual PPSprite GetVisualSprite()
	{
		return GetComponent<PPSprite>();
	}

	internal bool isPressed {
		get { return _pressTouch != null; }
	}

	internal void TouchBegan(PPTouch touch)
	{
		_pressTouch = touch;
		OnStateChanged();
	}

	internal void TouchEnded(PPTouch touch)
	{
		if (_pressTouch != touch) {
			return;
		}
		_pressTouch = null;
		if (this == null) {
			return;
		}
		OnStateChanged();
		if (!touch.cancelled && ReceivesInput && HitTest(touch.ToWorld(touch.screenPosition))) {
			_fireFrame = Time.frameCount;
			if (Tap != null) {
				try {
					Tap(this);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
	}

	/// <summary>Called when enabled or pressed changes.</summary>
	internal virtual void OnStateChanged()
	{
	}

	/// <summary>Every button that still exists, oldest first.</summary>
	internal static List<PPButtonBase> Live()
	{
		_all.RemoveAll(b => ReferenceEquals(b, null) || b == null);
		return new List<PPButtonBase>(_all);
	}
}

/// <summary>A button whose look is a sprite: each state plays its sprite name on `visual`.</summary>
public class PPSpriteButton : PPButtonBase
{
	public PPSprite visual;

	[SerializeField] string _normalState;
	[SerializeField] string _pressedState;
	[SerializeField] string _disabledState;
	[SerializeField] string _hoverState;

	[NonSerialized] PPButtonState _shown = PPButtonState.Normal;

	public string NormalState {
		get { return _normalState; }
		set { _normalState = value; }
	}

	public string PressedState {
		get { return _pressedState; }
		set { _pressedState = value; }
	}

	public string DisabledState {
		get { return _disabledState; }
		set { _disabledState = value; }
	}

	public string HoverState {
		get { return _hoverState; }
		set { _hoverState = value; }
	}

	public PPButtonState state {
		get { return !IsEnabled ? PPButtonState.Disabled : isPressed ? PPButtonState.Pressed : PPButtonState.Normal; }
	}

	internal override PPSprite GetVisualSprite()
	{
		return visual != null ? visual : base.GetVisualSprite();
	}

	protected virtual void Start()
	{
		if (state != PPButtonState.Normal) {
			OnStateChanged();
		}
	}

	internal override void OnStateChanged()
	{
		var now = state;
		if (now == _shown || visual == null) {
			_shown = now;
			return;
		}
		_shown = now;
		string name = now == PPButtonState.Disabled ? _disabledState : now == PPButtonState.Pressed ? _pressedState : null;
		if (string.IsNullOrEmpty(name)) {
			name = !string.IsNullOrEmpty(_normalState) ? _normalState : visual.startSprite;
		}
		if (!string.IsNullOrEmpty(name) && name != visual.spriteName) {
			visual.Play(name);
		}
	}
}

/// <summary>A plain button (its area is TouchArea, or its sprite's).</summary>
public class PPButton : PPButtonBase
{
}
