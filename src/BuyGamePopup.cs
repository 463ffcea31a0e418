using UnityEngine;
using RalteNex;

/// <summary>
/// Shows a purchase prompt with a sound and closes itself when the app resumes and the game is no
/// longer a trial. OnConfigure releases any previously requested sound before requesting a new one,
/// and OnDestroy releases the last one.
/// </summary>
public class BuyGamePopup : Popup {
	public PPButtonBase closeButton;
	public PPButtonBase purchaseButton;
	[PPSoundAlias] public string sound;
	private PPSound _sound;

	protected override void OnConfigure() {
		base.OnConfigure();

		if (_sound != null) {
			GlobalSingleton<PPSoundManager>.current.ReleaseSound(_sound);
		}
		_sound = GlobalSingleton<PPSoundManager>.current.RequestSound(sound);
	}

	protected override void OnOpen() {
		base.OnOpen();
		closeButton.Tap += Close;
		purchaseButton.Tap += Game.OnPurchaseTap;
		GlobalSingleton<PPSoundManager>.current.PlaySound(_sound);
	}

	private void OnApplicationPause(bool paused) {
		if (!paused && !Game.IsTrial) {
			Close(null);
		}
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_sound);
	}
}
