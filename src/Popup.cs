/*
 * Base class for popups. Awake counts the popup, adds a full-screen touch layer and preloads its
 * sprite bundle. Start hides the popup, runs OnConfigure and waits for textures, sounds and
 * subclass loading, then plays the appear animation, which calls OnOpen and later OnAppear. Close
 * runs at most once: it calls OnClose, drops the shared fade and plays the disappear animation.
 * One static fade overlay is shared by every open popup.
 */
using RalteNex;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class Popup : MonoBehaviour, IAnimation {
	const float FadeOpacity = 0.5f;
	static Transform _fadeTransform;
	static AnimatedFader _fade;
	static int _popups;

	[SerializeField]
	protected PPOpacityController opacityController;

	protected bool isReady;
	protected string _currentEvent;

	// Events
	protected AnimationSequence animationSequence;
	void IAnimation.SetAnimationSequence(AnimationSequence animationSequence) {
		this.animationSequence = animationSequence;
	}
	void IAnimation.SetOwner(CreatureStack stack) { }
	void IAnimation.SetTarget(FieldTile tile) { }
	/// <summary>
	/// When an animation sequence owns the popup, the popup is destroyed here instead of at the end
	/// of the disappear animation.
	/// </summary>
	void IAnimation.ReleaseAnimationSequence(AnimationSequence animationSequence) {
		this.Destroy();
	}

	void IAnimation.Play() {

	}

	void IAnimation.Stop() {

	}
	// Callbacks
	protected virtual void Awake() {
		_popups++;
		this._touchLayerArea = this.gameObject.AddComponent<TouchLayerArea>();
		this._touchLayerArea.FullScreen = true;
		this.OnPreConfigure();
		PPSprite sprite = this.GetComponent<PPSprite>();
		// Preloads only a bundle that nobody has requested yet, and remembers to request its
		// unload in Destroy.
		if (sprite != null && sprite.spriteBundle != null && !sprite.spriteBundle.IsPreloadRequested()) {
			sprite.spriteBundle.Preload();
			this._requireTextureUnload = true;
		}
	}

	protected virtual IEnumerator Start() {
		if (this.opacityController != null) {
			this.opacityController.opacity = 0f;
		}
		this.OnConfigure();
		// Always yields at least one frame before the loading flags are first tested.
		do {
			yield return null;
		} while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading || this.CheckResourceLoading());
		while (CheckLoading()) {
			yield return null;
		}
		this.isReady = true;
		base.StartCoroutine("AppearCoroutine");
	}

	protected virtual bool CheckResourceLoading() {
		return false;
	}

	protected virtual bool CheckLoading() {
		return false;
	}

	protected virtual void OnDestroy() {
		_popups--;
	}
	// Functions
	TouchLayerArea _touchLayerArea;

	bool _isDone;
	protected void Close(PPButtonBase button = null) {
		// Repeated calls, such as a second tap on a close button, are ignored.
		if (this._isDone) {
			return;
		}
		this.isReady = false;
		this._isDone = true;
		if (this._isAppearing) {
			// Appear was started by name, so it can be stopped here before it reaches OnOpen or
			// OnAppear.
			base.StopCoroutine("AppearCoroutine");
		}
		this.OnClose();
		this.isVisible = false;
		RemoveFade(base.transform);
		base.StartCoroutine("DisappearCoroutine");
	}

	protected virtual void OnPreConfigure() { }
	protected virtual void OnConfigure() { }
	protected virtual void OnOpen() { }
	protected virtual void OnAppear() { }
	protected virtual void OnClose() { }

	void Destroy() {
		PPSprite sprite = this.GetComponent<PPSprite>();
		if (this._requireTextureUnload && sprite != null && sprite.spriteBundle != null) {
			sprite.spriteBundle.RequireUnload();
		}
		Object.Destroy(this.gameObject);
	}

	bool _isAppearing;

	bool _requireTextureUnload;

	IEnumerator AppearCoroutine() {
		this._isAppearing = true;
		this.OnOpen();
		this.isVisible = true;
		this.opacityController.opacity = float.Epsilon;
		Transform tr = this.transform;
		tr.localScale = new Vector3(0.9f, 0.9f, 1f);
		System.GC.Collect();
		int counter = 0;
		do {
			yield return null;
		} while (Utilities.WaitFps(ref counter));
		AddFade(this.transform);
		const float duration = 0.3f;
		// Fades in over 0.3 s while scaling from 0.9 to 1. At 0.15 s, opacity is about 0.5.
		for (float time = Time.deltaTime; time < duration; time += Time.deltaTime) {
			float t = time / duration;
			this.opacityController.opacity = Mathf.Lerp(float.Epsilon, 1f, t);
			float scale = Easings.easeInOutQuad(0.9f, 1.0f, t);
			tr.localScale = new Vector3(scale, scale, 1f);
			yield return null;
		}
		tr.localScale = Vector3.one;
		this.opacityController.opacity = 1f;
		this._isAppearing = false;
		this.OnAppear();
	}

	IEnumerator DisappearCoroutine() {
		this._isAppearing = true;
		Transform tr = this.transform;
		const float duration = 0.22f;

		for (float time = 0f; time < duration; time += Time.deltaTime) {
			float t = time / duration;
			this.opacityController.opacity = Mathf.Lerp(1f, 0f, t);
			float scale = Easings.easeInOutQuad(1f, 0.88f, t);
			tr.localScale = new Vector3(scale, scale, 1f);
			yield return null;
		}
		this.opacityController.opacity = 0f;
		this._isAppearing = false;
		// With an animation sequence, the popup stays until ReleaseAnimationSequence destroys it.
		if (this.animationSequence == null) {
			this.Destroy();
		}
	}
	// Properties
	public static int popupsCount {
		get { return _popups; }
	}

	public bool isVisible { get; protected set; }
	public PPTouchLayer touchLayer {
		get { return this._touchLayerArea.Layer; }
	}
	// Fading
	static List<Transform> _transforms = new List<Transform>(3);

	public static void AddFade(Transform t) {
		if (_fade == null) {
			Vector3 position = t.position;
			// The overlay sits 0.01 further along z than the popup, and each later popup moves it
			// to its own depth.
			_fade = AnimatedFader.Create(position.z + 0.01f, null);
			_fade.Show(FadeOpacity);
			_fadeTransform = _fade.transform;
		} else {
			_fadeTransform.position = new Vector3(0f, 0f, t.position.z + 0.01f);
		}
		_fade.gameObject.layer = t.gameObject.layer;
		_fade.UpdateCamera();
		// Drops entries whose objects were destroyed, since Unity treats destroyed objects as
		// equal to null.
		for (int i = _transforms.Count - 1; i >= 0; i--) {
			if (_transforms[i] == null) {
				_transforms.RemoveAt(i);
			}
		}
		_transforms.Add(t);
	}

	public static void RemoveFade(Transform t) {
		for (int i = _transforms.Count - 1; i >= 0; i--) {
			Transform tr = _transforms[i];
			if (tr == null || tr == t) {
				_transforms.RemoveAt(i);
			}
		}
		// With no faded popups left, the overlay is hidden. Otherwise it moves behind the last
		// remaining popup and is recreated if needed.
		if (_transforms.Count == 0) {
			if (_fadeTransform != null) {
				_fade.Hide();
				_fade = null;
				_fadeTransform = null;
			}
		} else {
			float z = _transforms[_transforms.Count - 1].position.z + 0.01f;
			if (_fade == null) {
				_fade = AnimatedFader.Create(z, null);
				_fade.Show(FadeOpacity);
				_fadeTransform = _fade.transform;
			} else {
				_fadeTransform.position = new Vector3(0f, 0f, z);
			}
			_fade.gameObject.layer = t.gameObject.layer;
			_fade.UpdateCamera();
		}
	}

	public bool isFinished {
		get {
			return this._isDone;
		}
	}

	public string currentEvent {
		get { return this._currentEvent; }
	}
}
