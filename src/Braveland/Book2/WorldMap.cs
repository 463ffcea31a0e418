/*
 * Extends the shared world map with an items tutorial that runs after node events are handled.
 * Firing a node event leads to the same post-event check. That check starts the tutorial only when
 * tutorials are enabled, "items" is not among the completed tutorials, and the player owns an item
 * marked new.
 */
using System;
using System.Collections;
using UnityEngine;
using Braveland.GameData;

namespace Braveland.Book2 {

public class WorldMap : global::WorldMap {
	public BattleTutorialMessage tutorialMessagePrototype;
	public BattleTutorialMessageArrow tutorialMessageArrowPrototype;

	public bool itemsTutorial { get; set; }
	public static new WorldMap current { get { return (WorldMap)SingletonBehaviour<global::WorldMap>.current; } }

	protected override IEnumerator OnAfterFireEvent(NodeEvent nodeEvent) {
		return OnAfterNotifyEvents();
	}

	protected override IEnumerator OnAfterNotifyEvents() {
		var save = Save.Current;
		var player = GameData.Player.Current;

		if (!save.Progress.disableTutorial && !save.Progress.completedTutorials.Contains("items")) {
			if (player.Items.Exists(x => x.IsNew)) {
				yield return StartCoroutine(ItemsTutorialCoroutine());
			}
		}
	}

	IEnumerator ItemsTutorialCoroutine() {
		itemsTutorial = true;
		EnableMapControls(false);

		var pos = heroMenuButton.transform.position;
		pos.z -= 5;
		var msg = (BattleTutorialMessageArrow)Instantiate(tutorialMessageArrowPrototype, pos, Quaternion.identity);
		msg.SetLocalizedText("Tutorial2.Items.1", BattleTutorialLogic.GetMessage("Tutorial2.Items.1"));

		// With map controls off, only the hero menu button takes input. The loop polls its
		// fireAction once per frame until the button is pressed.
		heroMenuButton.ShouldReceiveInput = true;
		while (!heroMenuButton.fireAction)
			yield return null;
		heroMenuButton.ShouldReceiveInput = false;
		msg.Close();

		var popup = (HeroPopup)Instantiate(heroPopupPrototype, new Vector3(0, 0, 20), Quaternion.identity);
		popup.gameObject.SetActive(true);

		// Waits until every popup has closed, including the hero popup just opened, before map
		// controls are turned back on.
		while (Popup.popupsCount > 0)
			yield return null;

		EnableMapControls(true);
	}

}

}
