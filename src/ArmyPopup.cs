/*
 * Lets the player choose which available armies fill the equipped army slots, editing
 * Save.Current.Player directly. OnConfigure builds one small slot per equipped-slot anchor and one
 * big slot per available army, with locked placeholders on the remaining big anchors, and then
 * CheckTutorial decides whether a guided swap should run. Tapping a big slot equips that army into
 * the first empty slot if the star total stays within MaxStars, and tapping a small slot unequips
 * it. Both paths call RefreshSmallSlots and then RefreshBigSlots to redraw from the save, and they
 * mark the save dirty so it is stored once when the popup is destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

public class ArmyPopup : Popup {
    public HeroPopup heroPopupPrototype;
    public ArmyPopupUnitSmall smallSlotPrototype;
    public BattleTutorialMessageArrow tutorialMessagePrototype;
    /// <summary>
    /// Anchor i displays equipped slot i, so the number of anchors sets how many equipped slots are
    /// shown and refreshed.
    /// </summary>
    public Transform[] smallSlots;
    public ArmyPopupUnitBig bigSlotPrototype;
    public PPSprite bigSlotLockedPrototype;
    /// <summary>
    /// Anchor i displays player.AvailableArmy[i].
    /// </summary>
    public Transform[] bigSlots;
    public TextMesh starCount;
    [PPSpriteProperty]
    public string starSprite;
    public PPButtonBase okButton;
    public PPButtonBase heroButton;

    /// <summary>
    /// Set by WaitForPopup once another popup takes over; every tap handler returns early while it
    /// is true.
    /// </summary>
    protected bool _locked = false;
    /// <summary>
    /// Set by any equip or unequip; OnDestroy calls Store only when this is true.
    /// </summary>
    private bool _isSaveDirty = false;
    private ArmyPopupUnitSmall[] _smallSlots;
    private ArmyPopupUnitBig[] _bigSlots;
    private const string TutorialId = "organizeArmy";
    protected bool _tutorial;
    /// <summary>
    /// Equipped slot index the tutorial asks the player to clear; it becomes -1 once that slot is
    /// cleared, which moves the tutorial on to the placing step.
    /// </summary>
    private int _tutorialRemove;
    /// <summary>
    /// AvailableArmy index the tutorial asks the player to equip after the removal.
    /// </summary>
    private int _tutorialPlace;
    private BattleTutorialMessageArrow _tutorialMsg;

    /// <summary>
    /// Indexed by creature level minus one after the level is clamped to 1..5.
    /// </summary>
    private static readonly string[] starLevels = {
        "star_1", "star_2", "star_3", "star_4", "star_5"
    };

    protected override void OnConfigure() {
        Braveland.GameData.Player player = Braveland.GameData.Save.Current.Player;

        _smallSlots = new ArmyPopupUnitSmall[smallSlots.Length];
        for (var i = 0; i < _smallSlots.Length; i++) {
            var slot = (ArmyPopupUnitSmall)Instantiate(smallSlotPrototype,
                smallSlots[i].position, Quaternion.identity);
            // Links the slot's opacity to this popup's controller, so the slot fades together with
            // the popup.
            slot.opacityController.opacityController = opacityController;
            slot.transform.parent = smallSlots[i];
            // The shared tap handler reads this index to know which equipped slot was tapped.
            slot.button.Index = i;
            slot.button.Tap = OnSmallSlotTap;
            slot.gameObject.SetActive(true);
            _smallSlots[i] = slot;
        }
        RefreshSmallSlots();

        // Sized by the available armies, capped at the big slot anchors; anchors past that count get
        // a locked placeholder and no entry here.
        _bigSlots = new ArmyPopupUnitBig[Mathf.Min(player.AvailableArmy.Count, bigSlots.Length)];
        for (var i = 0; i < bigSlots.Length; i++) {
            // Anchors beyond the available armies get a locked sprite with no button and no entry
            // in _bigSlots.
            if (i >= player.AvailableArmy.Count) {
                var slot = (PPSprite)Instantiate(bigSlotLockedPrototype,
                    bigSlots[i].position, Quaternion.identity);
                slot.opacityController = opacityController;
                slot.transform.parent = bigSlots[i];
                slot.gameObject.SetActive(true);
                continue;
            }
            Braveland.GameData.PlayerArmy army = player.AvailableArmy[i];

            var bigSlot = (ArmyPopupUnitBig)Instantiate(bigSlotPrototype,
                bigSlots[i].position, Quaternion.identity);
            bigSlot.opacityController.opacityController = opacityController;
            bigSlot.transform.parent = bigSlots[i];
            bigSlot.button.Index = i;
            bigSlot.button.Tap = OnBigSlotTap;
            bigSlot.helpButton.Index = i;
            bigSlot.helpButton.Tap = OnBigSlotHelpTap;

            // The level is clamped before indexing, so level 7 plays star_5 and level 0 plays
            // star_1.
            bigSlot.star.Play(starLevels[Mathf.Clamp(army.Creature.level, 1, 5) - 1]);
            bigSlot.icon.ChangeBundle(army.Creature.iconSpriteBundle);
            bigSlot.icon.Play(army.Creature.iconSprite);
            int max = army.Creature.maxCreatures;
            // min is the usable count. With Count 12 and max 10 the text is "10+/10" in 6f6; with
            // Count 0 it is "0/10" in f66; any other count under max uses fff.
            int min = Mathf.Min(max, army.Count);
            bigSlot.count.text = string.Format(
                "<color=#{2}>{0}</color>/{1}",
                army.Count <= min ? min.ToString() : min.ToString() + "+",
                max.ToString(),
                min <= 0 ? "f66" : (min >= max ? "6f6" : "fff")
            );

            bigSlot.gameObject.SetActive(true);
            _bigSlots[i] = bigSlot;
        }
        RefreshBigSlots();
        CheckTutorial();
    }

    /// <summary>
    /// Number of armies that must stay equipped. Subclasses may override it, and a value of 0 or
    /// less lets every equipped slot be removed.
    /// </summary>
    protected virtual int GetMinRequiredUnits() {
        return 1;
    }
    /// <summary>
    /// Starts the tutorial only when every equipped slot is filled and some unequipped army with a
    /// usable count exists, so the player must first free enough stars to equip it. It stores the
    /// slot to clear and the army to place, and OnOpen then shows the first arrow.
    /// </summary>
    private void CheckTutorial() {
        if (Braveland.GameData.Save.Current.Progress.disableTutorial) {
            return;
        }
        if (Braveland.GameData.Save.Current.Progress.completedTutorials.Contains(TutorialId)) {
            return;
        }
        Braveland.GameData.Player player = Braveland.GameData.Save.Current.Player;
        int equippedCount = 0;
        int placeIndex = -1;
        // Counts equipped armies and records the first unequipped army whose usable count (count
        // capped at maxCreatures) is above zero.
        for (var i = 0; i < _bigSlots.Length; i++) {
            Braveland.GameData.PlayerArmy army = player.AvailableArmy[i];
            if (player.IsArmyEquipped(army)) {
                equippedCount++;
            }
            else if (placeIndex < 0 && Mathf.Min(army.Creature.maxCreatures, army.Count) > 0) {
                placeIndex = i;
            }
        }
        if (placeIndex < 0 || equippedCount < player.SlotCount) {
            return;
        }
        int totalStars = 0;
        for (var i = 0; i < player.SlotCount; i++) {
            Braveland.GameData.PlayerArmy army = player.GetEquippedArmy(i);
            if (army != null) {
                totalStars += army.Creature.level;
            }
        }
        // Number of stars that must be freed. Example: MaxStars 10, equipped levels 3, 4 and 3,
        // and a level-2 army to place give 10 + 2 - 10 = 2.
        int starTarget = totalStars + player.AvailableArmy[placeIndex].Creature.level - player.MaxStars;
        int removeIndex = -1;
        int removeStar = 0;
        for (var i = 0; i < player.SlotCount; i++) {
            Braveland.GameData.PlayerArmy army = player.GetEquippedArmy(i);
            // Chooses the lowest-level equipped army whose level is at least starTarget; in the
            // example both level-3 armies qualify and the first one, slot 0, wins because the
            // comparison is strict.
            if (army != null && army.Creature.level >= starTarget) {
                if (removeIndex < 0 || army.Creature.level < removeStar) {
                    removeIndex = i;
                    removeStar = army.Creature.level;
                }
            }
        }
        if (removeIndex < 0) {
            return;
        }
        _tutorial = true;
        _tutorialRemove = removeIndex;
        _tutorialPlace = placeIndex;
    }

    private void RefreshSmallSlots() {
        Braveland.GameData.Player player = Braveland.GameData.Save.Current.Player;

        int minRequiredUnits = GetMinRequiredUnits();
        // A minimum of zero or less always allows removal; otherwise removal is allowed only once
        // more armies are equipped than the minimum (with the default of 1, two must be equipped).
        bool allowRemove = minRequiredUnits <= 0;
        if (minRequiredUnits > 0) {
            int slotsEquipped = 0;
            for (var i = 0; i < player.SlotCount; i++) {
                if (player.GetEquippedArmy(i) != null) {
                    slotsEquipped++;
                    // The loop stops as soon as the count passes the minimum, because the exact
                    // total is not needed.
                    if (slotsEquipped > minRequiredUnits) {
                        allowRemove = true;
                        break;
                    }
                }
            }
        }

        for (var i = 0; i < _smallSlots.Length; i++) {
            RefreshSmallSlot(_smallSlots[i], player.GetEquippedArmy(i), allowRemove);
        }
    }
    private void RefreshSmallSlot(ArmyPopupUnitSmall slot, Braveland.GameData.PlayerArmy army, bool allowRemove) {
        // Empty slots are hidden and made untappable.
        if (army == null || army.Creature == null) {
            slot.opacityController.opacity = 0;
            slot.button.IsEnabled = false;
            return;
        }

        slot.icon.ChangeBundle(army.Creature.iconSpriteBundle);
        slot.icon.Play(army.Creature.iconSprite);
        slot.opacityController.opacity = 1;
        // When removal is not allowed, the remove marker is hidden and the button is disabled, so
        // the last required army cannot be unequipped.
        slot.removeIcon.opacity = allowRemove ? 1 : 0;
        slot.button.IsEnabled = allowRemove;
    }

    private void RefreshBigSlots() {
        Braveland.GameData.Player player = Braveland.GameData.Save.Current.Player;

        // Sums the levels of the equipped creatures into the "stars used / MaxStars" label.
        int totalStars = 0;
        for (var i = 0; i < player.SlotCount; i++) {
            Braveland.GameData.PlayerArmy equippedArmy = player.GetEquippedArmy(i);
            if (equippedArmy != null && equippedArmy.Creature != null) {
                totalStars += equippedArmy.Creature.level;
            }
        }
        starCount.text = totalStars.ToString() + "/" + player.MaxStars.ToString();

        for (var i = 0; i < _bigSlots.Length; i++) {
            Braveland.GameData.PlayerArmy army = player.AvailableArmy[i];
            RefreshBigSlot(_bigSlots[i], army, player.IsArmyEquipped(army));
        }
    }
    private void RefreshBigSlot(ArmyPopupUnitBig slot, Braveland.GameData.PlayerArmy army, bool equipped) {
        // Already equipped armies are disabled so they cannot be equipped twice.
        if (equipped) {
            slot.button.IsEnabled = false;
        }
        else {
            slot.button.IsEnabled = true;
        }
    }

    private void OnBigSlotTap(PPButtonBase button) {
        if (_locked) {
            return;
        }
        // During the tutorial, a big slot responds only after the removal step is done and only
        // for the target army; that tap closes the arrow and records the tutorial as completed.
        if (_tutorial) {
            if (_tutorialRemove != -1) {
                return;
            }
            if (button.Index != _tutorialPlace) {
                return;
            }
            if (_tutorialMsg) {
                _tutorialMsg.Close();
                _tutorialMsg = null;
            }
            _tutorial = false;
            Braveland.GameData.Save.Current.Progress.completedTutorials.Add(TutorialId);
        }
        Braveland.GameData.Player player = Braveland.GameData.Save.Current.Player;
        // Guards against a button index beyond the current army list.
        Braveland.GameData.PlayerArmy army = button.Index < player.AvailableArmy.Count
            ? player.AvailableArmy[button.Index] : null;
        if (army == null || army.Creature == null) {
            return;
        }
        // Ignores armies that are already equipped and armies whose usable count is zero.
        if (player.IsArmyEquipped(army) || Mathf.Min(army.Count, army.Creature.maxCreatures) <= 0) {
            return;
        }
        int replaceIndex = -1;
        int totalStars = 0;
        // Finds the first empty equipped slot and sums the stars already in use.
        for (var i = 0; i < player.SlotCount; i++) {
            Braveland.GameData.PlayerArmy associatedArmy = player.GetEquippedArmy(i);
            if (associatedArmy == null && replaceIndex < 0) {
                replaceIndex = i;
            }
            if (associatedArmy != null) {
                totalStars += associatedArmy.Creature.level;
            }
        }
        // The candidate's level is added before the empty-slot check, so totalStars is the total
        // as it would be after equipping.
        totalStars += army.Creature.level;
        if (replaceIndex < 0) {
            return;
        }
        // Over the limit, an info popup reports the would-be total against MaxStars and nothing is
        // equipped.
        if (totalStars > player.MaxStars) {
            var popup = WorldMap.current.MakeInfo(RalteNex.Localization.GetMessage("Popups.TooManyStars.Title"),
                string.Format(RalteNex.Localization.GetMessage("Popups.TooManyStars.Text"),
                    totalStars.ToString(), player.MaxStars.ToString()),
                GetComponent<PPSprite>().spriteBundle, starSprite);
            Vector3 pos = transform.position;
            // The info popup is placed at this popup's position, shifted by -7 on z.
            pos.z -= 7;
            popup.transform.position = pos;
            return;
        }
        player.SetEquippedArmy(replaceIndex, army);
        _isSaveDirty = true;

        // Small slots are refreshed first because their remove rule depends on the new equipped
        // count; big slots then update their enabled state and the star label.
        RefreshSmallSlots();
        RefreshBigSlots();
    }
    private void OnBigSlotHelpTap(PPButtonBase button) {
        if (_locked || _tutorial) {
            return;
        }

        // Shows short unit info for the tapped army; ignored while locked or during the tutorial.
        Braveland.GameData.PlayerArmy army = button.Index < Braveland.GameData.Save.Current.Player.AvailableArmy.Count
            ? Braveland.GameData.Save.Current.Player.AvailableArmy[button.Index] : null;
        if (army == null || army.Creature == null) {
            return;
        }
        Vector3 pos = transform.position;
        pos.z -= 7;
        UnitInfoShortPopup info = WorldMap.current.MakeUnitShortInfo(army.Creature);
        info.transform.position = pos;
    }

    private void OnSmallSlotTap(PPButtonBase button) {
        if (_locked) {
            return;
        }
        // During the tutorial, only the slot chosen by CheckTutorial may be cleared. Clearing it
        // moves the arrow to the target big slot and sets _tutorialRemove to -1, which opens the
        // placing step in OnBigSlotTap.
        if (_tutorial) {
            if (_tutorialRemove == -1) {
                return;
            }
            if (button.Index != _tutorialRemove) {
                return;
            }
            if (_tutorialMsg) {
                _tutorialMsg.Close();
            }
            // The arrow sits 30 units above the big slot and is shifted by -5 on z.
            Vector3 pos = _bigSlots[_tutorialPlace].transform.position;
            pos.y += 30f;
            pos.z -= 5;
            _tutorialMsg = (BattleTutorialMessageArrow)Instantiate(tutorialMessagePrototype,
                pos, Quaternion.identity);
            _tutorialMsg.SetLocalizedText("Tutorial.OrganizeArmy.2", RalteNex.Localization.GetMessage("Tutorial.OrganizeArmy.2"));
            _tutorialMsg.down = true;
            // Target big slots whose index modulo 4 is 2 or 3 get the arrow flipped to the right.
            _tutorialMsg.right = _tutorialPlace % 4 >= 2;
            _tutorialMsg.gameObject.SetActive(true);
            _tutorialRemove = -1;
        }
        // Any other tap clears that equipped slot; RefreshSmallSlot has already disabled the
        // button when removal is not allowed.
        Braveland.GameData.Save.Current.Player.SetEquippedArmy(button.Index, null);
        _isSaveDirty = true;

        RefreshSmallSlots();
        RefreshBigSlots();
    }

    protected override void OnOpen() {
        okButton.Tap = OnCloseTap;
        heroButton.Tap = OnHeroTap;
        // An active tutorial that is still at the removal step points an arrow at the slot to
        // clear. In any other state the tutorial is switched off so that taps are not blocked.
        if (_tutorial) {
            if (_tutorialRemove != -1) {
                if (_tutorialMsg) {
                    _tutorialMsg.Close();
                }
                Vector3 pos = _smallSlots[_tutorialRemove].transform.position;
                pos.z -= 5;
                _tutorialMsg = (BattleTutorialMessageArrow)Instantiate(tutorialMessagePrototype,
                    pos, Quaternion.identity);
                _tutorialMsg.SetLocalizedText("Tutorial.OrganizeArmy.1", RalteNex.Localization.GetMessage("Tutorial.OrganizeArmy.1"));
                _tutorialMsg.down = true;
                // The arrow points right for even, non-zero slot indices.
                _tutorialMsg.right = _tutorialRemove != 0 && _tutorialRemove % 2 == 0;
                _tutorialMsg.gameObject.SetActive(true);
            }
            else {
                _tutorial = false;
            }
        }
    }

    private void OnHeroTap(PPButtonBase button) {
        // Blocked during the tutorial so the player cannot leave before finishing it.
        if (_locked || _tutorial) {
            return;
        }
        HeroPopup popup = (HeroPopup)Instantiate(heroPopupPrototype, transform.position, Quaternion.identity);
        popup.gameObject.SetActive(true);
        // The hero popup replaces this one: WaitForPopup locks this popup and closes it once the
        // hero popup is visible.
        StartCoroutine(WaitForPopup(popup, true));
    }
    private void OnCloseTap(PPButtonBase button) {
        if (_locked || _tutorial) {
            return;
        }
        Close(button);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // Equipment changes made in this popup are persisted here, once.
        if (_isSaveDirty) {
            Braveland.GameData.Save.Current.Store();
        }
        if (_tutorialMsg) {
            _tutorialMsg.Close();
            _tutorialMsg = null;
        }
    }

    /// <summary>
    /// Sets the lock first so no taps are handled while waiting, moves this popup 5 units along z,
    /// then yields frame by frame until the other popup reports isVisible before closing itself.
    /// </summary>
    private IEnumerator WaitForPopup(Popup popup, bool wait) {
        _locked = true;
        transform.Translate(0, 0, 5);
        if (wait) {
            do {
                yield return null;
            } while (!popup.isVisible);
        }
        Close(null);
    }
}
