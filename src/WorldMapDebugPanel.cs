/*
 * A world map debug panel whose tap handlers save to and load from five numbered extra slots,
 * reset progress, unlock the map, set difficulty, and toggle ghost mode, chat skipping, battle
 * skipping and the UI camera. Each toggle writes its state to PlayerPrefs or to the current save,
 * then recolours its label: yellow (red for full battle skipping) when active, black when off.
 * Slot names come from SaveManager.MakeSlotName, built from the current save's DataId plus a dash
 * suffix and the current slot. The panel destroys its own GameObject as soon as it wakes.
 */
using Braveland.GameData;
using LitJson;
using RalteNex;
using System;
using System.Collections;
using UnityEngine;

public class WorldMapDebugPanel : MonoBehaviour
{
    public Camera uiCamera;
    public PPTextMesh debugButtonText;
    public PPOpacityController debugButton;
    public PPOpacityController debugPanel;
    public PPButtonBase[] difficulties;
    public PPTextMesh ghostText;
    public PPTextMesh noChatsText;
    public PPTextMesh noBattlesText;

    private void Awake()
    {
        // Removes the whole panel GameObject on wake, taking every handler below with it.
        Destroy(gameObject);
    }

    IEnumerator Start()
    {
        yield break;
    }

    private void UpdateColors()
    {
        UpdateDifficulties();
        UpdateGhost();
        UpdateNoChats();
        UpdateNoBattles();
        // The UI label is highlighted only when a UI camera is assigned and is currently disabled.
        UpdateColor("UI", uiCamera && !uiCamera.enabled);
    }

    private void UpdateColor(string name, bool value)
    {
        // Looks up a child by name and colours the first PPTextMesh under it; a missing child is
        // skipped without error.
        Transform tr = transform.Find(name);
        if (tr)
            tr.GetComponentInChildren<PPTextMesh>().color = value ? Color.yellow : Color.black;
    }

    private void Save(string prefix)
    {
        // A non-empty prefix becomes a dash suffix, e.g. "1" gives DataId + "-1"; an empty or null
        // prefix leaves the bare DataId.
        if (!string.IsNullOrEmpty(prefix))
            prefix = "-" + prefix;
        GlobalSingletonBehaviour<SaveManager>.current.Save(
            SaveManager.MakeSlotName(Braveland.GameData.Save.Current.DataId + prefix, GlobalSingletonBehaviour<SaveManager>.current.currentSlot),
            Braveland.GameData.Save.Current.ToElementary());
    }

    private void Load(string prefix)
    {
        if (!string.IsNullOrEmpty(prefix))
            prefix = "-" + prefix;
        var save = GlobalSingletonBehaviour<SaveManager>.current.Load(
            SaveManager.MakeSlotName(Braveland.GameData.Save.Current.DataId + prefix, GlobalSingletonBehaviour<SaveManager>.current.currentSlot));
        // Replaces the in-memory save with the loaded data, then reloads the world map scene so it
        // is rebuilt from it.
        Braveland.GameData.Save.Current.FromElementary(save);
        Loader.LoadLevel("worldmap");
    }

    private void Reset()
    {
        PlayerPrefs.DeleteKey("SkipChats");
        Chat.skipChats = false;
        PlayerPrefs.DeleteKey("SkipBattles");
        BattleEvent.skipBattles = BattleEventSkipBattles.None;
        // Writes null under the bare DataId, not through MakeSlotName as Save and Load do, before
        // the in-memory save is emptied and difficulty is set to 1.
        GlobalSingletonBehaviour<SaveManager>.current.Save(Braveland.GameData.Save.Current.DataId, (JValue)null);
        Braveland.GameData.Save.Current.FromElementary(null);
        Braveland.GameData.Save.Current.Progress.InitializeDifficulty(1);
        Loader.LoadLevel("worldmap");
    }

    private void OnButtonUITap()
    {
        if (uiCamera)
        {
            uiCamera.enabled = !uiCamera.enabled;
            // Stores 1 when the camera is now disabled and 0 when enabled; PlayerPrefs.Save writes
            // it out at once.
            PlayerPrefs.SetInt("Debug.UICameraDisabled", uiCamera.enabled ? 0 : 1);
            PlayerPrefs.Save();
        }
        UpdateColors();
    }

    private void OnButtonMouseTap()
    {
    }

    private void OnButtonSave1Tap()
    {
        Save("1");
    }

    private void OnButtonLoad1Tap()
    {
        Load("1");
    }

    private void OnButtonSave2Tap()
    {
        Save("2");
    }

    private void OnButtonLoad2Tap()
    {
        Load("2");
    }

    private void OnButtonSave3Tap()
    {
        Save("3");
    }

    private void OnButtonLoad3Tap()
    {
        Load("3");
    }

    private void OnButtonSave4Tap()
    {
        Save("4");
    }

    private void OnButtonLoad4Tap()
    {
        Load("4");
    }

    private void OnButtonSave5Tap()
    {
        Save("5");
    }

    private void OnButtonLoad5Tap()
    {
        Load("5");
    }

    private void OnButtonResetTap()
    {
        Reset();
    }

    private void OnButtonUnlockTap()
    {
        SingletonBehaviour<WorldMap>.current.UnlockMap();
    }

    private void OnButtonDebugTap()
    {
        UpdateColors();
        // Opening and closing swap the two opacities, so the button and the panel are never both
        // shown.
        debugPanel.opacity = 1.0f;
        debugButton.opacity = 0;
    }

    private void OnButtonCloseDebugTap()
    {
        debugButton.opacity = 1.0f;
        debugPanel.opacity = 0;
    }

    private void OnButtonGhostTap()
    {
        Braveland.GameData.Save.Current.Player.GhostMode = !Braveland.GameData.Save.Current.Player.GhostMode;
        UpdateGhost();
    }

    private void OnButtonNoChatsTap()
    {
        Chat.skipChats = !Chat.skipChats;
        // Only the active state is stored; turning it off deletes the key, so a missing key means
        // off.
        if (Chat.skipChats)
            PlayerPrefs.SetInt("SkipChats", 1);
        else
            PlayerPrefs.DeleteKey("SkipChats");
        UpdateNoChats();
    }

    private void OnButtonNoBattlesTap()
    {
        // Cycles through the enum values in declaration order; at the last value index + 1 equals
        // Length and the modulo wraps to index 0, and a value not in the array (IndexOf gives -1)
        // also moves to index 0.
        BattleEventSkipBattles[] values = (BattleEventSkipBattles[])Enum.GetValues(typeof(BattleEventSkipBattles));
        int index = Array.IndexOf(values, BattleEvent.skipBattles);
        BattleEvent.skipBattles = values[(index + 1) % values.Length];
        // Non-None modes are stored as their int value; None deletes the key.
        if (BattleEvent.skipBattles != BattleEventSkipBattles.None)
            PlayerPrefs.SetInt("SkipBattles", (int)BattleEvent.skipBattles);
        else
            PlayerPrefs.DeleteKey("SkipBattles");
        UpdateNoBattles();
    }

    private void OnDifficultyTap(PPButtonBase button)
    {
        // The log shows the 1-based number while the save keeps the zero-based button index.
        Debug.Log("Set difficulty to " + (button.Index + 1));
        Braveland.GameData.Save.Current.Progress.difficulty = button.Index;
        Braveland.GameData.Save.Current.Store();
        UpdateDifficulties();
    }

    private void OnButtonCrashTap()
    {
        throw new Exception("Crash");
    }

    private void UpdateDifficulties()
    {
        foreach (var b in difficulties)
        {
            // Highlights only the button whose Index matches the saved difficulty; these labels
            // are plain TextMesh, not PPTextMesh.
            b.GetComponentInChildren<TextMesh>().color = b.Index == Braveland.GameData.Save.Current.Progress.difficulty ? Color.yellow : Color.black;
        }
    }

    private void UpdateGhost()
    {
        ghostText.color = Braveland.GameData.Save.Current.Player.GhostMode ? Color.yellow : Color.black;
    }

    private void UpdateNoChats()
    {
        if (noChatsText)
            noChatsText.color = Chat.skipChats ? Color.yellow : Color.black;
    }

    private void UpdateNoBattles()
    {
        if (!noBattlesText)
            return;
        // Notify shows yellow, Full red, and None or any other value black.
        switch (BattleEvent.skipBattles)
        {
            case BattleEventSkipBattles.Notify:
                noBattlesText.color = Color.yellow;
                break;
            case BattleEventSkipBattles.Full:
                noBattlesText.color = Color.red;
                break;
            default:
                noBattlesText.color = Color.black;
                break;
        }
    }
}
