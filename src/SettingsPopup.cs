using System.Collections;
using Braveland.GameData;
using UnityEngine;

/// <summary>
/// The in-game settings (world map, battle): the music and sound switches, the difficulty of the
/// current game (not in battle, see disableDifficulty) and the way back to the main menu.
/// </summary>
public class SettingsPopup : Popup {
	const float ChildZOffset = 5f;

	public PPButtonBase closeButton;
	public PPButtonBase volumeButton;
	public PPButtonBase menuButton;
	/// <summary>One a difficulty; each button's Index is the difficulty it sets (0-2).</summary>
	public PPButtonBase[] difficultyButtons = new PPButtonBase[0];
	/// <summary>Beside difficultyButtons: shown on the current difficulty.</summary>
	public PPOpacityController[] difficultyMarks = new PPOpacityController[0];
	public SettingsVolumePopup volumePopup;

	/// <summary>Shows the difficulty without letting it change (set in battle, where the enemy is already scaled).</summary>
	[System.NonSerialized]
	public bool disableDifficulty;

	bool _locked;

	/// <summary>Makes the popup (Resources "SettingsPopup") at the given depth; activate it to show it.</summary>
	public static SettingsPopup Create(float z) {
		GameObject go = (GameObject)Instantiate(Resources.Load("SettingsPopup"), new Vector3(0f, 0f, z), Quaternion.identity);
		return go.GetComponent<SettingsPopup>();
	}

	protected override void OnConfigure() {
		for (int i = 0; i < difficultyButtons.Length; i++) {
			difficultyButtons[i].IsEnabled = !disableDifficulty;
		}
		RefreshDifficulty();
	}

	protected override void OnOpen() {
		closeButton.Tap = Close;
		volumeButton.Tap = OnVolumeTap;
		menuButton.Tap = OnMenuTap;
		for (int i = 0; i < difficultyButtons.Length; i++) {
			difficultyButtons[i].Tap = OnDifficultyTap;
		}
	}

	protected override void OnClose() {
		closeButton.Tap = null;
		volumeButton.Tap = null;
		menuButton.Tap = null;
		for (int i = 0; i < difficultyButtons.Length; i++) {
			difficultyButtons[i].Tap = null;
		}
	}

	/// <summary>
	/// Changes the game's difficulty; a lower one is remembered as the lowest played (see
	/// Progress.UpdateMinDifficulty).
	/// </summary>
	void OnDifficultyTap(PPButtonBase button) {
		if (_locked || disableDifficulty) {
			return;
		}
		Progress progress = Save.Current.Progress;
		if (progress.difficulty == button.Index) {
			return;
		}
		progress.difficulty = button.Index;
		progress.UpdateMinDifficulty();
		Save.Current.Store();
		RefreshDifficulty();
	}

	void OnVolumeTap(PPButtonBase button) {
		if (_locked) {
			return;
		}
		_locked = true;
		Vector3 position = transform.position;
		position.z -= ChildZOffset;
		SettingsVolumePopup popup = (SettingsVolumePopup)Instantiate(volumePopup, position, Quaternion.identity);
		popup.gameObject.SetActive(true);
		StartCoroutine(WaitForPopup(popup));
	}

	/// <summary>Saves and leaves for the main menu.</summary>
	void OnMenuTap(PPButtonBase button) {
		if (_locked) {
			return;
		}
		_locked = true;
		Save.Current.Store();
		Loader.LoadLevel("mainmenu");
	}

	/// <summary>Stays behind the volume popup and takes no taps until it has closed.</summary>
	IEnumerator WaitForPopup(Popup popup) {
		while (popup && !popup.isFinished) {
			yield return null;
		}
		_locked = false;
	}

	void RefreshDifficulty() {
		int difficulty = Save.Current.Progress.difficulty;
		for (int i = 0; i < difficultyMarks.Length && i < difficultyButtons.Length; i++) {
			if (difficultyMarks[i] != null) {
				difficultyMarks[i].opacity = difficultyButtons[i].Index == difficulty ? 1f : 0f;
			}
		}
	}
}
