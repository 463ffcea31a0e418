// Stand-in for the 2D framework's opacity tree (PPOpacityController, IPPOpaque,
// IPPOpacityControllable). Renders nothing; the opacities are kept for real: a controller's opacity
// multiplies down through the controllers, sprites and texts under it, and the parts registered
// with it are told when what they see changes.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Something with an opacity from 0 to 1.</summary>
public interface IPPOpaque
{
	float opacity { get; set; }
}

/// <summary>A part that follows an opacity controller (told the controller's resulting opacity).</summary>
public interface IPPOpacityControllable
{
	void ControllerOpacityChanged(float value);
}

public class PPOpacityController : MonoBehaviour, IPPOpaque
{
	/// <summary>The controller above this one; its opacity multiplies this one's.</summary>
	public PPOpacityController opacityController;
	/// <summary>The opacity that Start gives, unless one was set before.</summary>
	public float startOpacity = 1f;
	/// <summary>Parts listed in the scene: texts and sprites follow this controller; IPPOpacityControllable ones are told.</summary>
	public Component[] controllables;

	[SerializeField] float _opacity = 1f;
	[SerializeField] bool _opacitySet;

	protected bool _started;

	[NonSerialized] List<IPPOpacityControllable> _registered;
	[NonSerialized] float _notified = float.NaN;

	static readonly List<PPOpacityController> _listening = new List<PPOpacityController>();
	static bool _propagating, _again;

	public virtual float opacity {
		get { return _opacity; }
		set {
			_opacity = Mathf.Clamp01(value);
			_opacitySet = true;
			Changed();
		}
	}

	/// <summary>The opacity seen under this controller: its own times those of the controllers above.</summary>
	public float effectiveOpacity {
		get {
			float value = 1f;
			var c = this;
			for (int depth = 0; c != null && depth < 64; ++depth, c = c.opacityController) {
				value *= c._opacity;
			}
			return value;
		}
	}

	public virtual void Start()
	{
		if (_started) {
			return;
		}
		_started = true;
		if (!_opacitySet) {
			_opacity = Mathf.Clamp01(startOpacity);
		}
		Changed();
	}

	public void Register(IPPOpacityControllable controllable)
	{
		if (controllable == null) {
			return;
		}
		if (_registered == null) {
			_registered = new List<IPPOpacityControllable>();
		}
		if (!_registered.Contains(controllable)) {
			_registered.Add(controllable);
		}
		Listen();
		Notify(controllable, effectiveOpacity);
	}

	public void Unregister(IPPOpacityControllable controllable)
	{
		if (_registered != null) {
			_registered.Remove(controllable);
		}
	}

	void Listen()
	{
		if (!_listening.Contains(this)) {
			_listening.Add(this);
		}
	}

	/// <summary>Links the listed parts and tells every listening controller what changed.</summary>
	void Changed()
	{
		if (controllables != null) {
			foreach (var c in controllables) {
				if (c is PPTextMesh text) {
					text._listedBy = this;
				} else if (c is PPSprite sprite) {
					sprite._listedBy = this;
				} else if (c is IPPOpacityControllable) {
					Listen();
				}
			}
		}
		Propagate();
	}

	static void Propagate()
	{
		if (_propagating) {
			_again = true;
			return;
		}
		_propagating = true;
		try {
			for (int pass = 0; pass < 8; ++pass) {
				_again = false;
				_listening.RemoveAll(c => ReferenceEquals(c, null) || c == null);
				foreach (var c in _listening.ToArray()) {
					c.NotifyIfChanged();
				}
				if (!_again) {
					break;
				}
			}
		} finally {
			_propagating = false;
		}
	}

	void NotifyIfChanged()
	{
		float value = effectiveOpacity;
		if (value == _notified) {
			return;
		}
		_notified = value;
		if (_registered != null) {
			foreach (var c in _registered.ToArray()) {
				Notify(c, value);
			}
		}
		if (controllables != null) {
			foreach (var c in controllables) {
				if (c is IPPOpacityControllable listener && (_registered == null || !_registered.Contains(listener))) {
					Notify(listener, value);
				}
			}
		}
	}

	static void Notify(IPPOpacityControllable c, float value)
	{
		if (c is UnityEngine.Object o && o == null) {
			return;
		}
		try {
			c.ControllerOpacityChanged(value);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}
}
