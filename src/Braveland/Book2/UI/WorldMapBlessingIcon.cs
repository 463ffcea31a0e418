/*
 * Shows the icon at opacity 1 when the current player has a god blessing and at opacity 0
 * otherwise, and updates it on each GodBlessingChanged event. The _started and _attached flags
 * keep the handler subscribed at most once, and unsubscribed while the icon is disabled.
 */
using UnityEngine;
using System;
using Braveland.Book2.GameData;

namespace Braveland.Book2.UI {
public class WorldMapBlessingIcon:MonoBehaviour {
	public PPOpacityController opacityController;
	[NonSerialized] bool _started;
	[NonSerialized] bool _attached;

	void Start() {
		if (_started)
			return;

		_started = true;
		Player.Current.GodBlessingChanged += HandleGodBlessingChanged;
		_attached = true;

		// Applies the current state right away instead of waiting for the first change event.
		HandleGodBlessingChanged(null, null);
	}

	void OnEnable() {
		if (_started && !_attached) {
			Player.Current.GodBlessingChanged += HandleGodBlessingChanged;
			_attached = true;
		}
    }

    void OnDisable() {
    	if (_attached) {
			Player.Current.GodBlessingChanged -= HandleGodBlessingChanged;
			_attached = false;
		}
    }

	void HandleGodBlessingChanged (object sender, System.EventArgs e) {
		var player = Player.Current;
		opacityController.opacity = player.HasGodBlessing ? 1 : 0;
	}
}

}
