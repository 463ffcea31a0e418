/*
 * Tutorial message box that fades in after Start, stays shown, and fades out and destroys itself
 * on Close. Text must be set through SetLocalizedText before Start renders it, wrapped to width
 * 28. _state tracks the stage: 0 not started, 1 appearing, 2 shown, 3 closing. WaitTutorial
 * returns a step that holds the tutorial until the message is visible and its time runs out or a
 * touch begins, then closes the message.
 */
using System.Collections;
using UnityEngine;

public class BattleTutorialMessage : MonoBehaviour {
		
	public PPOpacityController opacityController;

	const float AppearTime = 0.30f;

	[System.NonSerialized]
	string _key;
	[System.NonSerialized]
	string _text;
	
	[UnityEngine.SerializeField]
	protected PPTextMesh textMesh;

	public bool isVisible { get; private set; }

	public void SetLocalizedText(string key) {
		SetLocalizedText(key, key == null ? null : RalteNex.Localization.GetMessage(key));
	}

	public void SetLocalizedText(string key, string text) {
		_key = key;
		_text = text;
	}

	void Start() {
		// A Close before Start has already set state 3 and requested destruction, so no text is
		// rendered and no fade starts.
		if(_state == 3)
			return;
		// Without a key, the raw text is wrapped; with a key, the text mesh gets both key and
		// text.
		if (_key == null) {
			textMesh.text = RalteNex.PPText.WrapRich (_text, BattleTutorialMessage.MaxTextWidth);
		} else {
			textMesh.SetLocalizedText (_key, _text, BattleTutorialMessage.MaxTextWidth);
		}
		opacityController.opacity = 0;
		StartCoroutine ("AppearCoroutine");
	}

	int _state;

	const int MaxTextWidth = 28;

	public void Close() {
		if (_state == 3)
			return;
		// A message that has not started appearing is destroyed at once, with no fade.
		if (_state == 0) {
			_state = 3;
			Destroy (gameObject);
			return;
		}
		if (_state == 1) {
			// The fade-in is stopped by name, so the fade-out starts from the current opacity.
			StopCoroutine("AppearCoroutine");
		}
		_state = 3;
		StartCoroutine ("DisappearCoroutine");
	}

	IEnumerator AppearCoroutine() {
		_state = 1;
		// The fade-in waits while textures are still loading.
		while (GlobalSingleton<PPTextureManager>.current.isLoading && _state == 1) {
			yield return null;
		}
		while (opacityController.opacity < 1) {
			yield return null;
			// Opacity rises by deltaTime / 0.30 each frame, so it is full after about 0.3 s, or
			// about 15 frames of 0.02 s.
			opacityController.opacity += Time.deltaTime * (1 / AppearTime);
		}
		isVisible = true;
		_state = 2;
	}
	
	IEnumerator DisappearCoroutine() {
		isVisible = false;
		while (opacityController.opacity > 0) {
			yield return null;
			opacityController.opacity -= Time.deltaTime * (1 / AppearTime);
		}
		Destroy (gameObject);
	}

	class WaitState : BattleTutorialState {

		BattleTutorialMessage _msg;
		bool _checkTouches;
		float _timeLeft;

		public WaitState(BattleTutorialMessage msg, float time) {
			_msg = msg;
			_timeLeft = time;
		}

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done) {
			// The first call only arms the touch check. From then on, any touch in the Began state
			// on any layer is cancelled and the time is zeroed, so the next visible call closes
			// the message.
			if (_checkTouches) {
				var layers = AutoSingletonBehaviour<PPTouchManager>.current.layers;
				for (int i = layers.Count - 1; i >= 0; i--) {
					var layer = layers[i];
					for (int k = layer.Touches.Count - 1; k >= 0; k--) {
						var touch = layer.Touches[k];
						if (touch.State == PPTouchState.Began) {
							touch.Cancel();
							_timeLeft = 0;
							done = false;
							return true;
						}
					}
				}
			}
			_checkTouches = true;

			// While the message is not yet visible, the step holds without spending its time.
			while (!_msg.isVisible) {
				done = false;
				return true;
			}
			_timeLeft -= Time.deltaTime;
			// Time counts only while the message is visible. For example, WaitTutorial(3) lasts 3
			// s after the fade-in completes.
			if (_timeLeft <= 0) {
				done = true;
				_msg.Close();
				return false;
			}

			done = false;
			return true;
		}
	}

	public BattleTutorialState WaitTutorial(float time) {
		return new WaitState (this, time);
	}
}
