/*
 * Sets up a battle scene when this object wakes. It makes sure the BattleScene object is live in
 * the hierarchy and parented here, and pushes the field back in depth. It then fills BattleScene
 * with its players, placeables, an optional tutorial and a priority-sorted list of scene scripts.
 * Players are added in a fixed order: player side, then enemy, then neutral when there is one. In
 * the editor, OnDrawGizmos prints two rough strength totals for the right-hand army.
 */
using UnityEngine;
using System;
using Braveland.GameData;

public class BattleSceneBuilder : MonoBehaviour {

	public GameObject battleSceneObject;
	public Field field;
	public GameObject leftArmy;
	public GameObject rightArmy;
	public GameObject neutralArmy;
	public Transform placeables;

	void Awake () {
		// An inactive reference, such as a prefab asset, is replaced by an instance at z 30 that
		// keeps the prefab's name, so every later step works on the live copy.
		if (!battleSceneObject.activeInHierarchy) {
			var go = (GameObject) Instantiate (battleSceneObject, new Vector3(0,0,30), Quaternion.identity);
			go.name = battleSceneObject.name;
			battleSceneObject = go;
		}
		battleSceneObject.transform.parent = transform;

		var pos = field.transform.position;
		// Only the field's depth changes; its x and y stay as authored.
		pos.z = 145;
		field.transform.position = pos;

		var player = Save.Current.Player;

		var script = battleSceneObject.GetComponent<BattleScene> ();
		script.field = field;

		// Tutorial

		if (!Save.Current.Progress.disableTutorial) {
			var logicComponent = GetComponent<BattleTutorialLogic> ();
			if (logicComponent != null) {
				// A tutorial with no className runs every time, since it can never be recorded as
				// completed; a named one runs until its name is in completedTutorials.
				if (string.IsNullOrEmpty (logicComponent.className) ||
				    !Save.Current.Progress.completedTutorials.Contains (logicComponent.className)) {
					logicComponent.scene = script;
					script.tutorial = new BattleTutorial (logicComponent);
				
				}
			}
		}

		var left = leftArmy.GetComponent<BattlePlayer> ();
		if (left == null) {
			// A left army without a BattlePlayer gets one built from the saved player. A right
			// army without one gets a bare component marked onRightSide instead.
			left = player.CreateBattlePlayer (leftArmy);
		}

		left.side = PlayerSide.Player;
		script.players.Add (left);

		var right = rightArmy.GetComponent<BattlePlayer> ();
		if (right == null) {
			right = rightArmy.AddComponent<BattlePlayer> ();
			right.onRightSide = true;
		}
		right.side = PlayerSide.Enemy;
		script.players.Add (right);

		// Neutral

		BattlePlayer neutral = null;
		// With no explicit neutral army, the placeables container becomes the neutral player's
		// object.
		if (neutralArmy == null && placeables != null) {
			neutralArmy = placeables.gameObject;
		}
		if (neutralArmy != null) {
			neutral = neutralArmy.GetComponent<BattlePlayer>();
			if (neutral == null) {
				neutral = neutralArmy.AddComponent<BattlePlayer>();
			}
			neutral.side = PlayerSide.Neutral;
			script.players.Add (neutral);
		}

		script.placeables = placeables;

		// Gather scripts

		var left1 = GetComponents<BattleSceneScriptBase> ();
		var left2 = script.GetComponents<BattleSceneScriptBase> ();
		if (left1.Length == 0) {
			script.scripts = left2;
		} else if (left2.Length == 0) {
			script.scripts = left1;
		} else {
			Array.Resize (ref left1, left1.Length + left2.Length);
			// Example: with 2 builder scripts and 3 scene scripts, left1 grows to 5 and left2
			// fills indices 2 to 4.
			Array.Copy (left2, 0, left1, left1.Length - left2.Length, left2.Length);
			script.scripts = left1;
		}

		// The comparer subtracts priorities, so lower priority values end up earlier.
		PPUtilities.BubbleSort (script.scripts, (a, b) => a.priority - b.priority);
	}

	void OnDrawGizmos() {

		// hp sums coolness × leadership × count and total sums leadership × count. Single stacks
		// count as one. hp is drawn rounded at the origin, with total 20 units below it.
		if (rightArmy != null) {
			float hp = 0;
			float total = 0;

			var creatureStats = rightArmy.GetComponentsInChildren<CreatureStackBuilder> ();
			for (int i = 0; i < creatureStats.Length; i++) {
				var creature = creatureStats [i].GetComponent<CreatureMetadata> ();
				hp += creature.coolness * creature.leadership * creatureStats [i].count;
				total += creature.leadership * creatureStats [i].count;
			}

			var singleStats = rightArmy.GetComponentsInChildren<SingleStackBuilder> ();
			for (int i = 0; i < singleStats.Length; i++) {
				var creature = singleStats [i].GetComponent<CreatureMetadata> ();
				hp += creature.coolness * creature.leadership;
				total += creature.leadership;
			}

			TextGizmo.Draw (Vector3.zero, Mathf.RoundToInt (hp).ToString ());
			TextGizmo.Draw (new Vector3 (0, -20, 0), total.ToString ());
		}
	}
}
