/*
 * Popup that lists the spells the player can cast with rage. OnConfigure fills one container for
 * each non-null spell, in array order. A slot's button is enabled only when the spell's cost is at
 * most currentRage, and each leftover container gets a locked sprite. Tapping an available spell
 * stores it in selectedSpell and closes through the select callback, while the close button uses
 * the close callback. During a tutorial, closing first waits for the SpecialPopupEnd phase, which
 * can set skipPhase to keep the popup open. isReady blocks every tap while the popup is closing or
 * a spell info popup is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using RalteNex;

public class RagePopup : Popup
{
  [SerializeField]
  private RagePopupSpell _spellPrototype;
  [SerializeField]
  private PPSprite _spellLockedPrototype;
  [SerializeField]
  private PPButtonBase _closeButton;
  [SerializeField]
  private Transform[] _spellContainers;
  [SerializeField]
  private TextMesh _rageValue;

  public Action<RagePopup> close;
  public Action<RagePopup> select;

  public Spell[] spells
  {
    get;
    set;
  }

  public int maxRage
  {
    get;
    set;
  }

  public int currentRage
  {
    get;
    set;
  }

  public Spell selectedSpell
  {
    get;
    set;
  }

  private List<RagePopupSpell> _spellSlots;

  /// <summary>
  /// Walks spells, skipping null entries the same way OnConfigure does, so index counts filled
  /// containers; for example, spells [A, null, B] puts B in container 1. Spells are matched by
  /// className. Returns that container's position moved down by 50 on y, or false with Vector3.zero
  /// if no match is found before the containers run out.
  /// </summary>
  public bool GetSpellPosition(Spell spell, out Vector3 pos)
  {
    int index = 0;
    for (int s = 0; s < spells.Length; s++)
    {
      if (spells[s] != null && spells[s].className == spell.className)
      {
        pos = _spellContainers[index].position;
        pos.y -= 50f;

        return true;
      }

      if (spells[s] != null)
      {
        index++;

        if (index >= _spellContainers.Length)
        {
          break;
        }
      }
    }

    pos = Vector3.zero;

    return false;
  }

  protected override void OnConfigure()
  {
    _closeButton.Tap = OnButtonCloseTap;

    Utilities.SetText(_rageValue, string.Format("{0} {1} <color=#7a5031>(max {2})</color>", RalteNex.Localization.GetMessage("Rage.Rage"), this.currentRage.ToString(), this.maxRage.ToString()));
    _spellSlots = new List<RagePopupSpell>(spells.Length);

    for (int s = 0; s < spells.Length; s++)
    {
      if (spells[s] == null)
      {
        continue;
      }

      // Spells past the number of containers get no slot.
      if (_spellSlots.Count >= _spellContainers.Length)
      {
        break;
      }

      var slot = Instantiate<RagePopupSpell>(_spellPrototype, _spellContainers[_spellSlots.Count].position, Quaternion.identity);
      slot.transform.parent = _spellContainers[_spellSlots.Count];
      slot.opacityController.opacityController = this.opacityController;
      slot.opacityController.Start();
      _spellSlots.Add(slot);
      slot.SetSpell(spells[s]);

      // Binds the spell to the scene's current player before its state and cost are read below.
      spells[s].SetPlayer(SingletonBehaviour<BattleScene>.current.currentPlayer);
      spells[s].UpdateState();

      slot.button.IsEnabled = (spells[s].GetCost() <= currentRage);
      slot.button.Tap = OnSpellTap;
      slot.helpButton.Tap = OnSpellHelpTap;
    }

    // Each container still empty after all spells are placed gets a locked sprite.
    for (int s = _spellSlots.Count; s < _spellContainers.Length; s++)
    {
      var slot = Instantiate<PPSprite>(_spellLockedPrototype, _spellContainers[s].position, Quaternion.identity);
      slot.transform.parent = _spellContainers[s];
      slot.opacityController = this.opacityController;
    }
  }

  private void OnButtonCloseTap(PPButtonBase button)
  {
    if (!this.isReady)
    {
      return;
    }

    DoClose(close);
  }

  private void OnSpellTap(PPButtonBase button)
  {
    if (!this.isReady)
    {
      return;
    }

    RagePopupSpell slot = (RagePopupSpell)button.ComponentReference;
    Spell spell = slot.spell;

    if ((spell == null) || (!spell.IsAvailable()))
    {
      return;
    }

    selectedSpell = spell;
    DoClose(select);
  }

  private void OnSpellHelpTap(PPButtonBase button)
  {
    if (!this.isReady)
    {
      return;
    }

    RagePopupSpell slot = (RagePopupSpell)button.ComponentReference;
    Spell spell = slot.spell;

    if (spell == null)
    {
      return;
    }

    StartCoroutine("ShowSpellInfo", spell);
  }

  private IEnumerator ShowSpellInfo(Spell spell)
  {
    if (spell == null)
    {
      yield break;
    }

    // Taps stay blocked until the info popup object is destroyed, which the Unity object test in
    // the loop below detects.
    this.isReady = false;
    Vector3 pos = this.transform.position;
    pos.z -= 5f;

    var popup = SingletonBehaviour<BattleScene>.current.ShowInfo(spell.title, spell.description, spell.iconSpriteBundle, spell.iconSprite);
    popup.transform.position = pos;

    while (popup)
    {
      yield return null;
    }

    this.isReady = true;
  }

  private void DoClose(Action<RagePopup> callback)
  {
    this.isReady = false;

    var scene = SingletonBehaviour<BattleScene>.current;
    if (scene.tutorial != null)
    {
      StartCoroutine(CloseTutorial(scene, callback));

      return;
    }

    if (callback != null)
    {
      callback(this);
      callback = null;
    }

    Close();
  }

  private IEnumerator CloseTutorial(BattleScene scene, Action<RagePopup> callback)
  {
    // skipPhase is reset before polling, so only a skip set during this SpecialPopupEnd phase
    // keeps the popup open; in that case isReady is restored and selectedSpell is cleared.
    scene.skipPhase = false;

    while (scene.tutorial.ProcessPhase(scene, BattleTutorialPhase.SpecialPopupEnd))
    {
      yield return null;
    }

    if (scene.skipPhase)
    {
      this.isReady = true;
      selectedSpell = null;

      yield break;
    }

    if (callback != null)
    {
      callback(this);
      callback = null;
    }

    Close();
  }

  protected override void OnDestroy()
  {
    // Clearing both callbacks drops the popup's references to its listeners before base cleanup.
    close = null;
    select = null;

    base.OnDestroy();
  }
}
