using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using RalteNex;

/// <summary>
/// Hint mode, entered from the help button while the player decides. A help mark shows over every
/// stack and beside the bottom buttons; tapping one explains it: a stack opens its full unit info,
/// a button mark tells what the button does. Tapping the help button again leaves hint mode, and
/// the player goes on deciding the same turn.
/// </summary>
public class HelpState : BattleStateBase {
	public static readonly HelpState instance = new HelpState();

	/// <summary>
	/// Localization names of the button hints, indexed like BattleScene.helpIconButtons
	/// (BattleScene.HelpSpecialAction ... HelpCourage).
	/// </summary>
	static readonly string[] HintNames = { "SpecialAction", "Wait", "Defense", "Rage", "Mana", "Courage" };

	public override IEnumerator Logic() {
		scene.helpButton.isSelected = true;
		scene.ShowIndication();
		SetHints(true);
		// The tap that opened hint mode is still reported by the help button in this frame.
		yield return null;
		while (!scene.helpButton.fireAction) {
			CreatureStack stack = GetTappedStack();
			if (stack) {
				UnitInfoFullPopup unitPopup = scene.ShowUnitInfoFull(stack.creature.metadata);
				while (unitPopup) yield return null;
			} else {
				int index = GetTappedHint();
				if (index >= 0) {
					InfoPopup infoPopup = ShowHint(index);
					while (infoPopup) yield return null;
				}
			}
			yield return null;
		}
		SetHints(false);
		scene.HideIndication();
		scene.helpButton.isSelected = false;
	}

	void SetHints(bool show) {
		List<CreatureStack> stacks = scene.totalCreatures;
		for (int i = 0; i < stacks.Count; ++i) {
			if (stacks[i]) stacks[i].SetHelpEnabled(show);
		}
		PPButtonBase[] hints = scene.helpIconButtons;
		if (hints == null) return;
		for (int i = 0; i < hints.Length; ++i) {
			if (!hints[i]) continue;
			bool on = show && HasHint(i);
			hints[i].gameObject.SetActive(on);
			hints[i].IsEnabled = on;
		}
	}

	/// <summary>
	/// The special action mark needs an action on the button, the rage and mana marks a hero with
	/// spells.
	/// </summary>
	bool HasHint(int index) {
		switch (index) {
			case BattleScene.HelpSpecialAction: return scene.specialButton.action != null;
			case BattleScene.HelpRage:
			case BattleScene.HelpMana: return scene.userPlayer != null && scene.userPlayer.hasSpecialButton;
			default: return index < HintNames.Length;
		}
	}

	CreatureStack GetTappedStack() {
		List<CreatureStack> stacks = scene.aliveCreatures;
		for (int i = stacks.Count - 1; i >= 0; --i) {
			if (stacks[i].CheckHelpClicked()) return stacks[i];
		}
		return null;
	}

	int GetTappedHint() {
		PPButtonBase[] hints = scene.helpIconButtons;
		if (hints == null) return -1;
		for (int i = 0; i < hints.Length; ++i) {
			if (hints[i] && hints[i].gameObject.activeInHierarchy && hints[i].fireAction) return i;
		}
		return -1;
	}

	InfoPopup ShowHint(int index) {
		if (index == BattleScene.HelpSpecialAction) {
			CreatureAction action = scene.specialButton.action;
			Localization.Load("Actions");
			PPSpriteBundle bundle = action.iconSpriteBundle != null ? action.iconSpriteBundle : action.owner.creature.sprite.spriteBundle;
			return scene.ShowInfo(Localization.GetMessage("Actions." + action.className + ".Title"), Localization.GetMessage("Actions." + action.className + ".Text"), bundle, action.iconSprite);
		}
		string key = "BattleHelp." + HintNames[index];
		PPSprite icon = GetHintIcon(index);
		return scene.ShowInfo(Localization.GetMessage(key + ".Title"), Localization.GetMessage(key + ".Text"), icon ? icon.spriteBundle : scene.uiSpriteBundle, icon ? icon.spriteName : null);
	}

	/// <summary>
	/// The picture of the button the hint is about, shown in the hint.
	/// </summary>
	PPSprite GetHintIcon(int index) {
		Component button = null;
		switch (index) {
			case BattleScene.HelpWait: button = scene.waitButton; break;
			case BattleScene.HelpDefense: button = scene.defenseButton; break;
			case BattleScene.HelpRage:
			case BattleScene.HelpMana: button = scene.rageButton; break;
		}
		return button ? button.GetComponentInChildren<PPSprite>() : null;
	}
}
