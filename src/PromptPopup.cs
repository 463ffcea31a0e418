/*
 * Yes/no prompt. Create loads the prompt prefab and sets the message. WaitForResult returns a
 * yield instruction that finishes once a result is set or the popup is destroyed. Process polls
 * the two buttons after the popup opens.
 */
using System.Collections;
using UnityEngine;

public class PromptPopup : Popup {
	public const string YesEvent = "yes";
	public const string NoEvent = "no";
	[SerializeField] PPButtonBase _yesButton;
	[SerializeField] PPButtonBase _noButton;
	[SerializeField] TextMesh _messageLabel;
	public string message { get; set; }
	public PromptPopupResult result { get; private set; }

	public static PromptPopup Create(float z, string message) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("PromptPopup"), new Vector3(0f, 0f, z), Quaternion.identity);
		PromptPopup popup = go.GetComponent<PromptPopup>();
		// Set before Start runs OnConfigure, which wraps the message at 35.
		popup.message = message;
		return popup;
	}

	public YieldInstruction WaitForResult() {
		return base.StartCoroutine(this.WaitForResultCoroutine());
	}

	protected override void OnConfigure() {
		Utilities.SetText(this._messageLabel, RalteNex.PPText.Wrap(this.message, 35));
	}

	protected override void OnOpen() {
		this.result = PromptPopupResult.Unknown;
		base.StartCoroutine("Process");
	}

	protected override void OnClose() {
		// Closing without a choice counts as No, so WaitForResult still ends.
		if (this.result == PromptPopupResult.Unknown) {
			this.result = PromptPopupResult.No;
		}
		base.OnClose();
	}

	IEnumerator Process() {
		while (true) {
			if (this._yesButton.fireAction) {
				this._currentEvent = YesEvent;
				this.result = PromptPopupResult.Yes;
				break;
			} else if (this._noButton.fireAction) {
				this._currentEvent = NoEvent;
				this.result = PromptPopupResult.No;
				break;
			}
			yield return null;
		}
		// currentEvent holds the choice for one extra frame before it is cleared and the popup
		// closes.
		yield return null;
		this._currentEvent = null;
		this.Close(null);
	}

	IEnumerator WaitForResultCoroutine() {
		while (this && this.result == PromptPopupResult.Unknown) {
			yield return null;
		}
	}
}
