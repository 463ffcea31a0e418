/*
 * Base component for tutorial scripts: Logic yields the steps, and className identifies the
 * tutorial for completion. GetMessage prefers an id + ".Tap" message. Otherwise it takes id's
 * message and replaces {ClickTapCapImp} with the Common.TapCapImp text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class BattleTutorialLogic : MonoBehaviour {

	public const float DefaultWaitTime = 3;
	public const float LongWaitTime = 180;

	public string className;

	public BattleScene scene {
		get;
		set;
	}

	public abstract IEnumerator<BattleTutorialState> Logic ();

	public static string GetMessage(string id) {
		var tapKey = ".Tap";
		string message;
		if (!RalteNex.Localization.TryGetMessage(id + tapKey, out message)) {
			var tap = RalteNex.Localization.GetMessage("Common.TapCapImp");
			message = RalteNex.Localization.GetMessage(id).Replace("{ClickTapCapImp}", tap);
		}
		return message;
	}
}
