/*
 * Debug panel whose Awake destroys its own game object, and whose Start coroutine ends at once.
 * UpdateColor tints each named child's text yellow when its debug flag is on and black when it is
 * off. The flags come from scene settings and static switches.
 */
using UnityEngine;
using System.Collections;
using System;

public class BattleSceneDebugPanel : MonoBehaviour {

	public PPTextMesh debugButtonText;
	public PPOpacityController debugButton;
	public PPOpacityController debugPanel;

	[NonSerialized]
	private BattleScene scene;

	void Awake() {

		Destroy (gameObject);
	}

	IEnumerator Start() {
		yield break;
	}

	void UpdateColors () {
		UpdateColor ("UI", !scene.uiCamera.enabled);
		UpdateColor ("Hover", scene.disableHover);
		UpdateColor ("DebugAI", AILogicState.debugAI);
		UpdateColor ("Damage", CreatureStack.debugDamage);
		UpdateColor ("Spells", BattlePlayer.unlimitedSpells);
	}

	void UpdateColor (string name, bool value) {
		// A child that is not found is skipped.
		var item = transform.Find(name);
		if (item != null) item.GetComponentInChildren<PPTextMesh>().color = value ? Color.yellow : Color.black;
	}
}
