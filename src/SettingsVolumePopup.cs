using UnityEngine;

/// <summary>
/// Music and sound switches. The choice is applied to the sound manager at once and kept in
/// PlayerPrefs; ApplySaved puts it back when the game starts.
/// </summary>
public class SettingsVolumePopup : Popup {
	public const string MusicVolumeKey = "Settings.MusicVolume";
	public const string SoundVolumeKey = "Settings.SoundVolume";

	public PPButtonBase closeButton;
	public PPButtonBase musicButton;
	public PPButtonBase soundButton;
	/// <summary>Shown while the music is on.</summary>
	public PPOpacityController musicOnMark;
	/// <summary>Shown while the sounds are on.</summary>
	public PPOpacityController soundOnMark;

	/// <summary>Gives the sound manager the volumes chosen in an earlier run (full volume if none).</summary>
	public static void ApplySaved() {
		PPSoundManager sound = GlobalSingletonBehaviour<PPSoundManager>.current;
		sound.musicVolume = PlayerPrefs.GetFloat(MusicVolumeKey, 1f);
		sound.soundVolume = PlayerPrefs.GetFloat(SoundVolumeKey, 1f);
	}

	protected override void OnConfigure() {
		Refresh();
	}

	protected override void OnOpen() {
		closeButton.Tap = Close;
		musicButton.Tap = OnMusicTap;
		soundButton.Tap = OnSoundTap;
	}

	protected override void OnClose() {
		closeButton.Tap = null;
		musicButton.Tap = null;
		soundButton.Tap = null;
	}

	void OnMusicTap(PPButtonBase button) {
		PPSoundManager sound = GlobalSingletonBehaviour<PPSoundManager>.current;
		sound.musicVolume = sound.musicVolume > 0f ? 0f : 1f;
		PlayerPrefs.SetFloat(MusicVolumeKey, sound.musicVolume);
		PlayerPrefs.Save();
		Refresh();
	}

	void OnSoundTap(PPButtonBase button) {
		PPSoundManager sound = GlobalSingletonBehaviour<PPSoundManager>.current;
		sound.soundVolume = sound.soundVolume > 0f ? 0f : 1f;
		PlayerPrefs.SetFloat(SoundVolumeKey, sound.soundVolume);
		PlayerPrefs.Save();
		Refresh();
	}

	void Refresh() {
		PPSoundManager sound = GlobalSingletonBehaviour<PPSoundManager>.current;
		if (musicOnMark != null) {
			musicOnMark.opacity = sound.musicVolume > 0f ? 1f : 0f;
		}
		if (soundOnMark != null) {
			soundOnMark.opacity = sound.soundVolume > 0f ? 1f : 0f;
		}
	}
}
