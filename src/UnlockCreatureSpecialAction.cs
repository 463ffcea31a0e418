/*
 * Locks or unlocks a special action from a saved variable flag, which flagNotSet can invert. This
 * applies only to actions owned on the player's side, and arena-only actions are never touched at
 * initialization. GetIsLocked computes the state.
 */
using UnityEngine;
using Braveland.GameData;
using UVector3 = UnityEngine.Vector3;
using LitJson;

public class UnlockCreatureSpecialAction : CreatureScript {
	public ActionBase action;
	[Flag] public string conditionFlag;
	public bool flagNotSet;
	public bool arenaOnly;
	
	public override void OnInitialize() {
		// Nothing happens when no action is assigned, or when its owner belongs to a side other
		// than the player.
		if (!action || action.owner && action.owner.player && action.owner.player.side != PlayerSide.Player) {
			return;
		}

		if (arenaOnly) {
			return;
		}

		action.isLocked = GetIsLocked();
	}
	public bool GetIsLocked() {
		// Actions owned by another side keep whatever lock state they already have.
		if (action.owner && action.owner.player && action.owner.player.side != PlayerSide.Player) {
			return action.isLocked;
		}

		if (arenaOnly) {
			return false;
		}

		// The action is unlocked when the flag, after optional inversion, is set. For example, a
		// set flag with flagNotSet false gives true, so it is not locked.
		bool flagSet = ((JValue) Save.Current.Variables.Data).Bool(conditionFlag);
		if (flagNotSet) {
			flagSet = !flagSet;
		}
		
		return !flagSet;
	}
}
