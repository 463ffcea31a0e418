/*
 * Adds or removes a special action on the creature, depending on a saved variable flag that
 * flagNotSet can invert. This happens once, when the creature initializes.
 */
using UnityEngine;
using Braveland.GameData;
using UVector3 = UnityEngine.Vector3;
using LitJson;

public class EnableCreatureSpecialAction : CreatureScript {
	public CreatureAction action;
	public string conditionFlag;
	public bool flagNotSet;
	
	public override void OnInitialize() {
		// The XOR inverts the flag when flagNotSet is true. For example, a set flag with
		// flagNotSet true gives false, so the action is removed.
		bool enable = ((JValue) Save.Current.Variables.Data).Bool(conditionFlag) ^ flagNotSet;

		if (enable) {
			if (creature.specialActions != null) {
				// If the action is already present, nothing is added and the owner is not set
				// again.
				if (System.Array.IndexOf(creature.specialActions, action) >= 0) {
					return;
				}
			}
			
			if (creature.specialActions == null) {
				creature.specialActions = new CreatureAction[] {action};
			}
			else {
				int oldSize = creature.specialActions.Length;
				System.Array.Resize(ref creature.specialActions, oldSize + 1);
				creature.specialActions[oldSize] = action;
			}
			
			action.SetOwner(stack);
		}
		else {
			if (creature.specialActions == null) {
				return;
			}

			int idx = System.Array.IndexOf(creature.specialActions, action);

			if (idx < 0) {
				return;
			}

			// The slot is nulled rather than removed, so the array keeps its length and the other
			// actions keep their indices.
			creature.specialActions[idx] = null;
		}
	}
}
