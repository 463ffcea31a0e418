/*
 * Raises a custom attribute counter on the creature at initialization, optionally gated by a saved
 * variable flag.
 */
using UnityEngine;
using Braveland.GameData;
using UVector3 = UnityEngine.Vector3;
using LitJson;
using PPTech;

public class SetCreatureFlag : CreatureScript {
	public string flag;
	[Flag] public string conditionFlag;
	public bool flagNotSet;
	
	public override void OnInitialize() {
		// A blank condition flag makes the increment unconditional.
		if (!PPText.IsNullOrWhiteSpace(conditionFlag)) {
			bool enable = ((JValue) Save.Current.Variables.Data).Bool(conditionFlag) ^ flagNotSet;
			if (!enable) {
				return;
			}
		}

		// Increments instead of assigning, so two scripts raising the same flag leave it at 2.
		creature.attributes.custom[flag] = ((JValue) creature.attributes.custom).Int(flag) + 1;
	}
}
