/*
 * Builds a spell-selection popup for battle. Each child of the spell container is a named slot. A
 * slot holds a tappable spell entry when some spell's className starts with the slot's name, and a
 * locked sprite otherwise. The caller sets spells, maxMana and currentMana before configuration
 * runs. Tapping an available spell stores it in selectedSpell and closes through select, while the
 * close button closes through close. During a tutorial, closing first waits on a tutorial phase,
 * which can cancel it. isReady blocks input while the popup is closing and while a spell info
 * popup is open.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Braveland.Book2 {

public class WizardSpellsPopup : Popup {
	[SerializeField] WizardSpellsPopupSpell _spellPrototype;
	[SerializeField] PPSprite _spellLockedPrototype;
	[SerializeField] PPButtonBase _closeButton;
	[SerializeField] Transform _spellContainer;
	[SerializeField] TextMesh _rageValue;
	List<WizardSpellsPopupSpell> _spellSlots;	

	public Action<WizardSpellsPopup> close;
	public Action<WizardSpellsPopup> select;

	public Spell[] spells { get; set; }
	public int maxMana { get; set; }
	public int currentMana { get; set; }
	public Spell selectedSpell { get; set; }

	public bool GetSpellPosition(Spell spell, out Vector3 pos) {
		for (int count = _spellContainer.childCount, i = 0; i < count; i++) {
			var child = _spellContainer.GetChild(i);
			// Matching is by prefix, so the first child whose name begins the spell's className
			// wins. With no match, the method returns false and a zero position.
			if (spell.className.StartsWith(child.name)) {
				pos = child.position;
				return true;                
			}
		}
		pos = Vector3.zero;
		return false;
	}

	protected override void OnConfigure() {
		_closeButton.Tap = OnButtonCloseTap;
		_rageValue.text = currentMana.ToString() + "/" + maxMana.ToString();

		_spellSlots = new List<WizardSpellsPopupSpell>(spells.Length);

		for (int i = 0; i < spells.Length; i++) {
			if (spells[i]) {
				spells[i].SetPlayer(BattleScene.current.currentPlayer);
				spells[i].UpdateState();
			}
		}

		// Fill spells
		for (int i = _spellContainer.childCount - 1; i >= 0; i--) {
			var child = _spellContainer.GetChild(i);
			var type = child.name;

			Spell spell = null;
			for (int j = 0; j < spells.Length; j++) {
				if (spells[j] != null && spells[j].className.StartsWith(type)) {
					spell = spells[j];
					break;
				}
			}
			
			if (!spell) {
				var locked = (PPSprite)Instantiate(_spellLockedPrototype, child.position, Quaternion.identity);
				locked.transform.parent = child;
				locked.opacityController = opacityController;
			}
			else {
				var spellInstance = (WizardSpellsPopupSpell)Instantiate(_spellPrototype, child.position, Quaternion.identity);
				spellInstance.transform.parent = child;

				spellInstance.opacityController.opacityController = opacityController;
				spellInstance.opacityController.Start();

				_spellSlots.Add(spellInstance);

				spellInstance.SetSpell(spell);
				// A spell that costs more than the current mana is still shown, but its button is
				// disabled. For example, a cost of 5 with currentMana 3 disables it.
				spellInstance.button.IsEnabled = spell.GetCost() <= currentMana;
				spellInstance.button.Tap = OnSpellTap;
				spellInstance.helpButton.Tap = OnSpellHelpTap;
			}
		}
	}

	void OnButtonCloseTap(PPButtonBase button) {
		if (!this.isReady)
			return;

		DoClose(close);
	}

	void OnSpellTap(PPButtonBase button) {
		if (!this.isReady)
			return;

		var slot = (WizardSpellsPopupSpell)button.ComponentReference;
		var spell = slot.spell;
		if (spell == null || !spell.IsAvailable())
			return;

		this.selectedSpell = spell;
		DoClose(select);
	}

	void OnSpellHelpTap(PPButtonBase button) {
		if (!this.isReady)
			return;

		var slot = (WizardSpellsPopupSpell)button.ComponentReference;
		var spell = slot.spell;
		if (spell == null)
			return;

		StartCoroutine("ShowSpellInfo", spell);
	}

	IEnumerator ShowSpellInfo(Spell spell) {
		if (spell == null)
			yield break;
		
		this.isReady = false;

		var pos = transform.position;
		pos.z -= 5;
		var popup = SingletonBehaviour<BattleScene>.current.ShowInfo(spell.title, spell.description, spell.iconSpriteBundle, spell.iconSprite);
		popup.transform.position = pos;
		// A destroyed Unity object compares as false, so this loop waits until the info popup is
		// gone before input is allowed again.
		while (popup)
			yield return null;

		this.isReady = true;
	}

	void DoClose(Action<WizardSpellsPopup> callback) {
		isReady = false;
		var scene = BattleScene.current;
		// While a tutorial is running, the callback and Close are left to CloseTutorial.
		if (scene.tutorial != null) {
			StartCoroutine(CloseTutorial(scene, callback));
			return;
		}

		if (callback != null) {
			callback(this);
			callback = null;
		}

		Close();
	}

	IEnumerator CloseTutorial(BattleScene scene, Action<WizardSpellsPopup> callback) {
		// Reset before the phase runs, so the check below sees only a skip raised during this
		// phase.
		scene.skipPhase = false;

		while (scene.tutorial.ProcessPhase(scene, BattleTutorialPhase.SpecialPopupEnd))
			yield return null;

		// A skip keeps the popup open: input is re-enabled and the selection is cleared without
		// calling the callback.
		if (scene.skipPhase) {
			this.isReady = true;
			selectedSpell = null;
			yield break;
		}

		if (callback != null) {
			callback(this);
			callback = null;
		}

		Close();
	}

	/// <summary>
	/// Drops the callback references before the base teardown runs.
	/// </summary>
	protected override void OnDestroy() {
		close = null;
		select = null;

		base.OnDestroy();
	}
}

}
