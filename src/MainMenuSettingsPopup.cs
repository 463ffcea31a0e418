/*
 * Runs the settings menu popup with close, volume, difficulty and credits buttons. Handlers are
 * attached on open and removed on close. Volume and credits each open a child popup, push this one
 * back, wait until the child is visible and then close this popup; _locked blocks a second tap
 * from opening another.
 */
using UnityEngine;
using System.Collections;

public class MainMenuSettingsPopup : Popup
{
    [SerializeField]
    PPSpriteButton _closeButton;

    [SerializeField]
    PPSpriteButton _volumeButton;

    [SerializeField]
    PPSpriteButton _difficultyButton;

    [SerializeField]
    PPSpriteButton _creditsButton;


    [SerializeField]
    SettingsVolumePopup _volumePopup;

    [SerializeField]
    MainMenuSettingsDisplayPopup _displayPopup;

    bool _locked;

    protected override void OnConfigure()
    {
        // The difficulty button is retitled and enabled only when a non-empty title comes back.
        var diffTitle = Braveland.AchievementManager.GetSettingsTitle();
        if (!string.IsNullOrEmpty(diffTitle))
        {
            _difficultyButton.GetComponentInChildren<PPTextMesh>().text = diffTitle;
            _difficultyButton.IsEnabled = true;
        }
    }

    protected override void OnOpen()
    {
        _closeButton.Tap = Close;

        _volumeButton.Tap = OnVolumeTap;

        _difficultyButton.Tap = OnDifficultyTap;

        _creditsButton.Tap = OnCreditsTap;
    }

    protected override void OnClose()
    {
        _closeButton.Tap = null;
        _volumeButton.Tap = null;
        _difficultyButton.Tap = null;
        _creditsButton.Tap = null;
    }

    private void OnVolumeTap(PPButtonBase button)
    {
        if (_locked) return;
        _locked = true;
        // Instantiates the serialized volume popup at this popup's position and activates it.
        var volume = (Popup)Instantiate(_volumePopup, transform.position, Quaternion.identity);
        volume.gameObject.SetActive(true);
        StartCoroutine(WaitForPopup(volume, true));
    }

    private void OnDifficultyTap(PPButtonBase button)
    {
        Braveland.AchievementManager.ShowSettings();
    }

    void OnCreditsTap(PPButtonBase button)
    {
        if (_locked) return;
        _locked = true;
        var credits = CreditsPopup.Create(transform.position.z);
        credits.gameObject.SetActive(true);
        StartCoroutine(WaitForPopup(credits, true));
    }

    IEnumerator WaitForPopup(Popup popup, bool wait)
    {
        _locked = true;
        // Moves back 5 units in z so the child popup draws in front.
        transform.Translate(0f, 0f, 5f);
        if (wait)
        {
            do
            {
                yield return null;
            }
            while (!popup.isVisible);
        }
        // Closes this popup once the child is visible; with wait false it closes at once.
        Close(null);
    }
}
