/*
 * Shows the player's gold in a text label, redrawing on each GoldChanged event while the component
 * is enabled. _started keeps OnEnable from subscribing before Start has run, and _attached
 * prevents double subscription or unsubscribing when not subscribed. Each new subscription redraws
 * at once, so gold changed while disabled still appears.
 */
using System;
using Braveland.ArmyData;
using Braveland.GameData;
using UnityEngine;
using RalteNex;

public class WorldMapGoldBar : MonoBehaviour
{
    public TextMesh goldText;

    [NonSerialized]
    private bool _started;
    [NonSerialized]
    private bool _attached;

    #region Unity handlers

    void Start()
    {
        if (_started)
            return;
        _started = true;
        Save.Current.Player.GoldChanged += HandleGoldChanged;
        _attached = true;
        // The handler ignores sender and args, so nulls are enough to force the first draw.
        HandleGoldChanged(null, null);
    }

    void OnEnable()
    {
        if (_started && !_attached)
        {
            Save.Current.Player.GoldChanged += HandleGoldChanged;
            _attached = true;
            HandleGoldChanged(null, null);
        }
    }

    void OnDisable()
    {
        if (_attached)
        {
            Save.Current.Player.GoldChanged -= HandleGoldChanged;
            _attached = false;
        }
    }

    #endregion

    #region Events

    private void HandleGoldChanged(object sender, EventArgs e)
    {
        var player = Save.Current.Player;
        goldText.text = player.Gold.ToString();
    }

    #endregion
}
