/*
 * Shows a reward message with an image, an optional caption over the image and an optional hint
 * button. Create instantiates the RewardPopup resource at depth z and fills the text and image.
 * The sound is requested in OnConfigure, played in OnOpen and released in OnDestroy. SetHint
 * stores a callback that is invoked with this popup when the hint button is tapped.
 */
using System;
using UnityEngine;

public class RewardPopup : Popup
{
    public PPButtonBase okButton;
    public TextMesh text;
    public float imageCenterOffset;
    public PPSprite image;
    public PPOpacityController imageTextOpacityController;
    public TextMesh imageText;
    public PPSprite hintSprite;
    public PPSpriteButton hintButton;
    
    [PPSoundAlias]
    public string sound;
    
    private Action<RewardPopup> _onHint;
    
    PPSound _sound;
    
    public static RewardPopup Create(float z, string message, PPSpriteBundle spriteBundle, string sprite)
    {
        // Loads the prefab at Resources path "RewardPopup"; the cast expects a GameObject.
        var instance = (GameObject)Instantiate(Resources.Load("RewardPopup"), new Vector3(0, 0, z), Quaternion.identity);
        
        var popup = instance.GetComponent<RewardPopup>();

        // A null message is shown as empty text.
        popup.SetText(message ?? string.Empty);
        popup.SetImage(spriteBundle, sprite);
        
        return popup;
    }

    public void SetText(string text)
    {
        // Wraps the message with a width of 38 before it is shown.
        Utilities.SetText(this.text, RalteNex.PPText.Wrap(text, 38));
    }

    public void SetImage(PPSpriteBundle spriteBundle, string sprite)
    {
        image.ChangeBundle(spriteBundle);
        
        image.Play(sprite);
    }
    
    public void SetHint(Action<RewardPopup> callback)
    {
        // A callback shows and enables the hint button. Null hides it, disables it and clears Tap,
        // so OnHintTap is only wired while _onHint is set.
        if (callback != null)
        {
            _onHint = callback;
            hintSprite.opacity = 1;
            hintButton.IsEnabled = true;
            hintButton.Tap = OnHintTap;
        }
        else
        {
            _onHint = null;
            hintSprite.opacity = 0;
            hintButton.IsEnabled = false;
            hintButton.Tap = null;
        }
    }
    
    public void SetImageText(string text)
    {
        // A null or empty caption hides the caption instead of setting its text.
        if (string.IsNullOrEmpty(text))
        {
            imageTextOpacityController.opacity = 0;
        }
        else
        {
            Utilities.SetText(imageText, text);
            imageTextOpacityController.opacity = 1;
        }
    }

    public void OffsetImageToCenter()
    {
        image.offset = new Vector2(0, imageCenterOffset);
    }
    

    protected override void OnConfigure()
    {
        // Releases a sound from an earlier configure first, so reconfiguring keeps a single
        // request.
        if (_sound != null)
        {
            PPSoundManager.current.ReleaseSound(_sound);
        }
        _sound = PPSoundManager.current.RequestSound(sound);
    }

    protected override void OnOpen()
    {
        base.OnOpen();
        okButton.Tap += Close;
        
        // Plays the sound requested in OnConfigure, so configuration must come before opening.
        PPSoundManager.current.PlaySound(_sound);
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        PPSoundManager.current.ReleaseSound(_sound);
        _sound = null;
        _onHint = null;
    }

    private void OnHintTap(PPButtonBase button)
    {
        _onHint.Invoke(this);
    }
}
