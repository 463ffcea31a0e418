/*
 * Display settings popup: builds a sorted list of distinct screen sizes, and the left and right
 * buttons cycle through it with wrap-around. Another button toggles windowed mode. On apply it
 * calls ChangeResolutionScreen.ChangeResolution only when the choice differs from the current
 * screen. The handlers read the list and selected index that OnConfigure fills, and
 * UpdateResolution refreshes the label and tick after every change.
 */
using RalteNex;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuSettingsDisplayPopup : Popup
{
    [SerializeField]
    private PPSpriteButton _closeButton;
    [SerializeField]
    private PPSpriteButton _applyButton;
    [SerializeField]
    private PPSpriteButton _leftButton;
    [SerializeField]
    private PPSpriteButton _rightButton;
    [SerializeField]
    private PPTextMesh _resolutionText;
    [SerializeField]
    private PPSpriteButton _windowModeButton;
    [SerializeField]
    private PPSprite _windowModeTick;

    private List<ResolutionInfo> _resolutions;
    private int _resolutionIndex;
    private bool _fullScreenState;

    protected override void OnConfigure()
    {
        _resolutions = new List<ResolutionInfo>();

        // Screen.resolutions can list one size several times, for example once per refresh rate,
        // so only the first entry for each width and height pair is kept.
        foreach (var r in Screen.resolutions)
        {
            int existing = -1;
            for (int i = 0; i < _resolutions.Count; ++i)
            {
                if (_resolutions[i].width == r.width && _resolutions[i].height == r.height)
                {
                    existing = i;
                    break;
                }
            }
            if (existing < 0)
            {
                _resolutions.Add(new ResolutionInfo()
                {
                    width = r.width,
                    height = r.height
                });
            }
        }

        _resolutions.Sort(ResolutionComparison);

        // Falls back to the first, smallest entry when the current resolution isn't in the list.
        _resolutionIndex = 0;
        var res = Screen.currentResolution;
        for (int i = 0; i < _resolutions.Count; ++i)
        {
            if (_resolutions[i].width == res.width && _resolutions[i].height == res.height)
            {
                _resolutionIndex = i;
                break;
            }
        }
        _fullScreenState = Screen.fullScreen;

        UpdateResolution();
    }

    /// <summary>
    /// Orders by width, then height, ascending: 1280×720, 1280×1024, 1920×1080.
    /// </summary>
    private int ResolutionComparison(ResolutionInfo x, ResolutionInfo y)
    {
        if (x.width < y.width)
            return -1;
        else if (x.width > y.width)
            return 1;

        if (x.height < y.height)
            return -1;
        else if (x.height > y.height)
            return 1;


        return 0;
    }
    private void UpdateResolution()
    {
        if (_resolutionIndex < _resolutions.Count)
        {
            var r = _resolutions[_resolutionIndex];
            _resolutionText.text = string.Format("{0}×{1}", r.width.ToString(), r.height.ToString());
        }

        // The tick marks windowed mode, so it shows when fullscreen is off.
        _windowModeTick.opacity = !_fullScreenState ? 1 : 0;
    }

    protected override void OnOpen()
    {
        _closeButton.Tap += Close;

        _leftButton.Tap += OnResoultionTap;
        _rightButton.Tap += OnResoultionTap;
        _applyButton.Tap += OnApplyTap;
        _windowModeButton.Tap += OnWindowModeTap;
    }

    private void OnWindowModeTap(PPButtonBase button)
    {
        _fullScreenState = !_fullScreenState;
        UpdateResolution();
    }
    private void OnApplyTap(PPButtonBase button)
    {
        if (_resolutionIndex < _resolutions.Count)
        {
            var r = _resolutions[_resolutionIndex];
            var cr = Screen.currentResolution;
            // Nothing is applied when both size and mode match the current screen.
            if (r.width != cr.width || r.height != cr.height || _fullScreenState != Screen.fullScreen)
                ChangeResolutionScreen.ChangeResolution(r.width, r.height, _fullScreenState);
        }
        else
        {
            // With an empty list only the window mode can change, and the current size is kept.
            var cr = Screen.currentResolution;
            if (_fullScreenState != Screen.fullScreen)
                ChangeResolutionScreen.ChangeResolution(cr.width, cr.height, _fullScreenState);
        }
    }
    private void OnResoultionTap(PPButtonBase button)
    {
        // button.Index is the step. Adding Count keeps the sum non-negative so it wraps: with
        // Count 5, index 0 and step -1, (5+0-1)%5 = 4.
        _resolutionIndex = (_resolutions.Count + _resolutionIndex + button.Index) % _resolutions.Count;
        UpdateResolution();
    }


    private class ResolutionInfo
    {
        public int width;
        public int height;
    }
}
