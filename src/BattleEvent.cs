/*
 * Map node event that starts a battle and handles its result. Fire runs an optional script and, on
 * the easiest difficulty, warns when the battle is much stronger than the army; a cancel steps the
 * hero back. Otherwise it either simulates the battle in skip mode (grant rewards, then process a
 * win) or records mission data in BattleScene and loads the level. ProcessNotification handles the
 * reported outcome: on a win it resets wait variables, runs the completion script and enables
 * follow-up nodes; on a loss it may offer a lower difficulty, shows hints or gold compensation,
 * and steps back. While visible, the event keeps its danger icon in sync with the player's
 * equipped army.
 */
using System;
using System.Collections;
using UnityEngine;
using LitJson;
using Braveland.GameData;

public class BattleEvent : NodeEvent {
    /// <summary>
    /// Save variable keys removed after a win when shouldResetEvents is true.
    /// </summary>
    public const string RandomEventsWaitKey = "randomEventsWait";
    public const string DungeonEventsWaitKey = "dungeonEventsWait";
    /// <summary>
    /// A loss reported before this round shows the "run too soon" message.
    /// </summary>
    public const int MinCompensationRound = 2;

    /// <summary>
    /// Shared skip mode. With any value other than None, battles with both power values set are
    /// simulated instead of loaded.
    /// </summary>
    public static BattleEventSkipBattles skipBattles;

    [Scene] public string levelName;
    [WorldMapEvent(typeof(BattleEvent))]
    public string onFire;
    [WorldMapEvent(typeof(BattleEvent))]
    public string onComplete;
    /// <summary>
    /// A completion script can set this to take over the ProcessComplete call; it is reset to false
    /// before each completion script runs.
    /// </summary>
    public bool processManual {
        get;
        set;
    }
    public bool stayEnabled;
    public Node[] enableNodes;
    public NodeEvent[] enableEvents;
    public float battlePower;
    public float battlePowerLight;
    public bool isBoss;
    public bool isCheckpoint;

    protected PPSprite _battleIcon;

    /// <summary>
    /// Player whose EquippedArmyChanged event is currently bound, kept so that unbinding targets
    /// the same object.
    /// </summary>
    private Player _eventHolder;
    private bool _cancel;
    /// <summary>
    /// Makes ProcessComplete a one-time operation for this event.
    /// </summary>
    private bool _processed;

    protected bool _promptIfDifficult = true;
    protected virtual bool shouldResetEvents {
        get {
            return true;
        }
    }

    public override void Configure(JObject config) {
        base.Configure(config);
    }

    public void Cancel() {
        _cancel = true;
    }

    public override IEnumerator Fire() {
        _cancel = false;
        if (!String.IsNullOrEmpty(onFire)) {
            yield return WorldMap.current.script.StartCoroutine(onFire, this);
        }
        // The warning appears only on difficulty 0, when the ratio of battle power to army power
        // exceeds the second-to-last danger tier factor (for example power 300 against an army of
        // 100 gives 3), or when the army has no power. Declining it cancels the event.
        if (!_cancel && _promptIfDifficult && Save.Current.Progress.difficulty == 0) {
            float playerPower = Save.Current.Player.ArmyPower;
            if (playerPower < float.Epsilon || (GetBattlePower() / playerPower > Tables.BattleDanger[Tables.BattleDanger.Length - 2].factor)) {
                PromptPopup prompt = PromptPopup.Create(20, RalteNex.Localization.GetMessage("Popups.DifficultBattle"));
                yield return prompt.WaitForResult();
                if (prompt.result != PromptPopupResult.Yes) {
                    _cancel = true;
                }
            }
        }
        if (_cancel) {
            stopExecution = true;
            node.map.StepBack();
            yield break;
        }
        GlobalSingletonBehaviour<RalteNex.GooglePlay.GooglePlayLicensingManager>.current.CheckLicense(OnLicenseChecked);
        if (ShouldSkipBattle()) {
            // fake battle
            int gold = BattleScene.CalculateGoldReward(battlePower,
                Save.Current.Player.DifficultyTable[Save.Current.Progress.difficulty].goldIncomeFactor, 10, 0);
            int xp = BattleScene.CalculateXPReward(battlePowerLight, 1f);
            Save.Current.Player.AddGold(gold);
            Save.Current.Player.AddXP(xp);
            Braveland.AchievementHelper.WinBattle();
            if (skipBattles != BattleEventSkipBattles.Full) {
                AlertPopup alert = AlertPopup.Create(20, String.Format("Gold: {0}\nXP: {1}", gold, xp));
                while (alert) {
                    yield return null;
                }       
            }
            // Shows one level-up popup at a time, waiting for each to be destroyed, until no
            // level-up is pending.
            while (Save.Current.Player.ShouldLevelUp() > 0) {
                Popup popup = (Popup)Instantiate(node.map.levelUpPopupPrototype,
                    new Vector3(0, 0, 20), Quaternion.identity);
                popup.gameObject.SetActive(true);
                while (popup) {
                    yield return null;
                }
            }
            while (Popup.popupsCount > 0) {
                yield return null;
            }
            // The win is processed inside this coroutine by stepping the enumerator manually, so
            // its yields pass through Fire.
            IEnumerator processing = ProcessNotification(new JObject() { { "win", true } });
            while (processing.MoveNext()) {
                yield return processing.Current;
            }
            yield break;
        }
        // The static fields must be set before LoadBattle so the battle scene knows which node and
        // event to report back to, and which checkpoint level to use.
        BattleScene.missionNode = node.name;
        BattleScene.missionEvent = name;
        BattleScene.checkpoint = isCheckpoint ? levelName : null;
        ConfigureBattle();
        node.map.LoadBattle(levelName);
    }

    public override IEnumerator ProcessNotification(JValue notification) {
        // A string result counts as a win only when it is "+".
        if (notification.ValueType == JValueType.String) {
            notification = new JObject() { { "win", notification.String() == "+" } };
        }
        if(notification.Bool("win")) {
            if(shouldResetEvents) {
                Save.Current.Variables.Data.Remove(DungeonEventsWaitKey);
                Save.Current.Variables.Data.Remove(RandomEventsWaitKey);
            }
        } else {
            bool skipToCompensation = false;
            int losses = 0;
            // Losses are counted only above the lowest difficulty and only while fewer than three
            // fallback offers were declined. Every even count, such as the 2nd or 4th loss, offers
            // to drop one difficulty level.
            if (Save.Current.Progress.difficulty > 0 && Save.Current.Progress.difficultyFallbackSkipped < 3) {
                losses = Save.Current.Progress.consecutiveLosses += 1;
            }

            if (Save.Current.Progress.difficulty > 0 && losses > 0 && 0 == (losses % 2)) {
                PromptPopup prompt = PromptPopup.Create(20, RalteNex.Localization.GetMessage("Popups.DifficultyFallback"));
                bool yes = false;
                // Polls the prompt each frame and remembers whether "yes" was ever chosen before
                // it finished.
                while (true) {
                    if (prompt.currentEvent == "yes") {
                        yes = true;
                    }
                    if (prompt.isFinished) {
                        break;
                    }
                    yield return null;
                }
                if (yes) {
                    skipToCompensation = true;
                    Save.Current.Progress.difficulty--;
                }
                else {
                    Save.Current.Progress.difficultyFallbackSkipped ++;
                }
            }

            bool shown = false;
            if (!shown && !skipToCompensation) {
                Player player = Save.Current.Player;
                bool full = true;
                // If the first min(SlotCount, AvailableArmy.Count) available armies are all at
                // their maxCreatures, a reorganize hint is shown; otherwise, with 1000 or more
                // gold, a spend-gold hint is shown instead.
                for (int i = Mathf.Min(player.SlotCount, player.AvailableArmy.Count) - 1; i >= 0; i--) {
                    PlayerArmy army = player.AvailableArmy[i];
                    if (army.Count < army.Creature.maxCreatures) {
                        full = false;
                        break;
                    }
                }
                if (full) {
                    shown = true;
                    AlertPopup popup = AlertPopup.Create(20,
                        RalteNex.Localization.GetMessage("Popups.ReorganizeArmy"));
                    while (popup) {
                        yield return null;
                    }
                }
            }
            if (!shown && !skipToCompensation && Save.Current.Player.Gold >= 1000) {
                shown = true;
                AlertPopup popup = AlertPopup.Create(20,
                    RalteNex.Localization.GetMessage("Popups.SpendGold"));
                while (popup) {
                    yield return null;
                }
            }
            if (!shown && notification.Int("gold") == 0 || !skipToCompensation && notification.Int("round") < MinCompensationRound) {
                shown = true;
                AlertPopup popup = AlertPopup.Create(20,
                    RalteNex.Localization.GetMessage("Popups.RunTooSoon"));
                while (popup) {
                    yield return null;
                }
            }
            // Gold compensation is added only when no other message was shown and the reported
            // gold is positive.
            if (!shown && notification.Int("gold") > 0) {
                Save.Current.Player.AddGold(notification.Int("gold"));
                AlertPopup popup = AlertPopup.Create(20,
                    string.Format(RalteNex.Localization.GetMessage("Popups.GoldCompensation"),
                        notification.Int("gold").ToString()));
                while (popup) {
                    yield return null;
                }
            }
            // Moves the hero back only if it is still on this node.
            if (node.map.hero.node == node) {
                node.map.StepBack();
            }
            Save.Current.Store();
            yield break;
        }
        if(!GlobalSingletonBehaviour<RalteNex.GooglePlay.GooglePlayLicensingManager>.current.isLicensed
            && GlobalSingletonBehaviour<AdManager>.current.CountInterstitial()) {
            RalteNex.GooglePlay.GooglePlayAdsManager.current.ShowInterstitial(true);
        }
        // A win clears the loss streak.
        Save.Current.Progress.consecutiveLosses = 0;
        processManual = false;
        Coroutine coroutine = null;
        if (!String.IsNullOrEmpty(onComplete)) {
            coroutine = WorldMap.current.script.StartCoroutine(onComplete, this);
        }
        // StartCoroutine runs the script up to its first yield, so a script that sets
        // processManual by then keeps ProcessComplete deferred until it finishes. The later call
        // is a no-op if _processed is already set.
        if (!processManual) {
            ProcessComplete();
        }
        if (coroutine != null) {
            yield return coroutine;
        }
        ProcessComplete();
        Save.Current.Store();
    }

    public void ProcessComplete() {
        if (_processed) {
            return;
        }
        _processed = true;
        // Hides this event unless stayEnabled, then enables every configured follow-up node and
        // event, skipping null entries.
        if (!stayEnabled) {
            isEnabled = false;
        }
        if (enableNodes != null) {
            foreach (Node node in enableNodes) {
                if (node == null) {
                    continue;
                }
                node.isEnabled = true;
            }
        }
        if (enableEvents != null) {
            foreach (NodeEvent evt in enableEvents) {
                if (evt == null) {
                    continue;
                }
                evt.isEnabled = true;
            }
        }
    }
    public override void SetActive(bool active) {
        base.SetActive(active);
        // Binds to the current player's events only while visible and unbinds when hidden.
        // _eventHolder must be assigned before BindPlayerEvents, which reads it.
        if (isVisible) {
            RefreshIcon();
            if (_eventHolder == null) {
                _eventHolder = Save.Current.Player;
                BindPlayerEvents(_eventHolder);
            }
        }
        else if (_eventHolder != null) {
            UnbindPlayerEvents(_eventHolder);
            _eventHolder = null;
        }
    }
    public override string GetSpotSprite() {
        return isBoss ? "spot_battle_boss" : "spot_battle";
    }

    protected virtual void ConfigureBattle() {
    }
    protected virtual bool ShouldSkipBattle() {
        return battlePower > 0 && battlePowerLight > 0 && skipBattles != BattleEventSkipBattles.None;
    }
    protected virtual float GetBattlePower() {
        return battlePower;
    }

    protected virtual void BindPlayerEvents(Player player) {
        _eventHolder.EquippedArmyChanged += OnEquippedArmyChanged;
    }
    protected virtual void UnbindPlayerEvents(Player player) {
        _eventHolder.EquippedArmyChanged -= OnEquippedArmyChanged;
    }

    protected override void Awake() {
        // Creates a child danger icon 90 units above the spot, scaled to 0.8, before base.Awake
        // runs.
        var iconObj = new GameObject("Icon");
        var iconTrans = iconObj.transform;
        iconTrans.parent = transform;
        iconTrans.localPosition = new Vector3(0, 90f, -0.01f);
        _battleIcon = iconObj.AddComponent<PPSprite>();
        _battleIcon.scale = new Vector2(0.8f, 0.8f);
        _battleIcon.spriteBundle = WorldMap.current.objsBundle;
        base.Awake();
    }
    protected override void Start() {
        base.Start();
        RefreshIcon();
    }
    protected override void OnDestroy() {
        if (_eventHolder != null) {
            UnbindPlayerEvents(_eventHolder);
            _eventHolder = null;
        }
        base.OnDestroy();
    }

    private static void OnLicenseChecked(bool success) {
        // When the license check fails, the ad manager is refreshed and an interstitial or ad is
        // prepared if the ad manager allows it.
        if (!success) {
            GlobalSingletonBehaviour<AdManager>.current.Refresh();
            if (GlobalSingletonBehaviour<AdManager>.current.CheckPossibleInterstitial()) {
                RalteNex.GooglePlay.GooglePlayAdsManager.current.PreloadInterstitial();
            }
            if (GlobalSingletonBehaviour<AdManager>.current.CheckPossibleAd()) {
                RalteNex.GooglePlay.GooglePlayAdsManager.current.CreateAd("YOUR_AD_UNIT_ID", false);
            }
        }
    }

    private void OnEquippedArmyChanged(object sender, EventArgs e) {
        RefreshIcon();
    }

    /// <summary>
    /// Plays the icon of the first danger tier, except the last, whose factor is at least battle
    /// power divided by army power. The last tier's icon is the fallback when the army has no power
    /// or no earlier tier matches.
    /// </summary>
    protected virtual void RefreshIcon() {
        float playerPower = Save.Current.Player.ArmyPower;
        if (playerPower > float.Epsilon) {
            float factor = GetBattlePower() / playerPower;
            for (var i = 0; i < Tables.BattleDanger.Length - 1; i++) {
                if (factor <= Tables.BattleDanger[i].factor) {
                    _battleIcon.Play(Tables.BattleDanger[i].icon);
                    return;
                }
            }
        }
        _battleIcon.Play(Tables.BattleDanger[Tables.BattleDanger.Length - 1].icon);
    }
}
