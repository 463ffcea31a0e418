/*
 * Runs the world map scene: it builds a road graph from the Node and Road objects in the scene,
 * restores node and hero state from the save, then runs staged script triggers and hides the
 * loader before handing control to the player. A tap goes through TapNode, SetWalkingTarget and
 * MoveHero, which uses ConstructPath's breadth-first marks to build a route and animates the hero
 * along each road's baked points. FireNode and FireEvent then run the events on the node the hero
 * reached, saving and refreshing the map after each one. Input is gated by counters in
 * EnableMapControls, so every disable must be paired with an enable. The Show* methods return
 * coroutines that finish when their popup is destroyed, so callers can yield on them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using LanneRex;
using Braveland.GameData;

/// <summary>
/// Scene singleton whose Start coroutine drives the whole map lifecycle; other code reaches it to
/// open popups, find nodes and load other scenes.
/// </summary>
public class WorldMap : SingletonBehaviour<WorldMap> {
    public const string sceneName = "worldmap";

    /// <summary>
    /// The static opacity flag is reset whenever the map wakes, and Start sets it back to true only
    /// after the loader has been hidden.
    /// </summary>
    protected override void DoAwake() {
        base.DoAwake();
        animateOpacity = false;
    }

    protected override void DoDestroy() {
        base.DoDestroy();
        GlobalSingleton<PPTextureManager>.current.IncrementBatch();
    }

    /// <summary>
    /// Static, so its value carries across scene loads until DoAwake resets it.
    /// </summary>
    public static bool animateOpacity = false;

    public WorldMapScript script { get; set; }
    [HideInInspector] public WorldMapSceneBuilder builder;

    public PPSpriteBundle objsBundle;
    public WorldMapView view;
    public WorldMapHero hero;
    public PPSpriteButton heroMenuButton;
    public PPSpriteButton settingsMenuButton;
    public GameObject roadDotPrototype;
    public RewardPopup rewardPopupPrototype;
    public ShopPopup shopPopupPrototype;
    public HeroPopup heroPopupPrototype;
    public ArmyPopup armyPopupPrototype;
    public Chat chatPrototype;
    public InfoPopup infoPopupPrototype;
    public ItemInfoPopup itemInfoPopupPrototype;
    public UnitInfoShortPopup unitInfoShortPopupPrototype;
    public Popup levelUpPopupPrototype;
    public GameObject moveTargetPrototype;
    public BuyGamePopup buyGamePopupPrototype;
    public float moveSpeedup;
    public int moveSpeedupNodeCount;
    public PPSpriteBundle[] preloadSpriteBundles;
    public float roadDotSpacing = 16f;
    public float roadDotPadding = 8f;

    /// <summary>
    /// Set by LoadBattle and LoadScreen; trigger loops, Start and FireNode check it to stop running
    /// scripts once a scene change has been requested.
    /// </summary>
    protected bool _loading;

    public Transform nodesContainer { get; set; }

    private Node _startNode;
    private Node[] _nodes;
    /// <summary>
    /// Keyed by GameObject name and filled in LoadNodes; when two nodes share a name, the later one
    /// overwrites the earlier.
    /// </summary>
    private Dictionary<string, Node> _nodeIndex;
    private List<Road> _roads;
    /// <summary>
    /// Rightmost enabled node x from the previous ProcessNodes pass; 0 means no pass has run yet,
    /// so no pan happens.
    /// </summary>
    private float _mapXLimit;
    /// <summary>
    /// Set while a running event yields WaitForNodeTap; the next tap on an enabled node is stored
    /// in tappedNode instead of moving the hero.
    /// </summary>
    private bool _waitForNodeTap;

    public Node tappedNode { get; set; }
    public Node gotoNode { get; set; }

    private bool _mapControlsEnabled;
    /// <summary>
    /// Starts at 0, so controls stay off until Start ends; each enable adds 1, each disable
    /// subtracts 1, and controls are on only while the count is above 0.
    /// </summary>
    private int _mapControlsEnabledCounter;
    /// <summary>
    /// Changed only when leaveView is passed, so it differs from the control counter only by the
    /// balance of plain disables. Example: after Start the counts are 1 and 1; MoveHero's
    /// EnableMapControls(false, true) makes them 0 and 0, so mapViewEnabled stays true during a
    /// walk, whereas FireEvent's plain disable gives 0 and 1, so it becomes false.
    /// </summary>
    private int _mapViewEnabledCounter = 1;
    public bool mapControlsEnabled { get { return _mapControlsEnabled; } }
    public bool mapViewEnabled { get { return _mapControlsEnabled  || _mapControlsEnabledCounter == _mapViewEnabledCounter; } }

    /// <summary>
    /// Returns null for an unknown name; it works only after Start has created the index.
    /// </summary>
    public Node FindNode(string nodeName) {
        Node target;
        if (!_nodeIndex.TryGetValue(nodeName, out target)) {
            return null;
        }
        return target;
    }

    public NodeEvent FindEvent(string nodeName, string eventName) {
        Node node = FindNode(nodeName);
        // Unity's object truth test makes a missing or destroyed node give null rather than throw.
        return node ? node.FindEvent(eventName) : null;
    }

    public NodeScript FindScript(string nodeName, string scriptName) {
        Node node = FindNode(nodeName);
        return node ? node.FindScript(scriptName) : null;
    }

    public InfoPopup MakeInfo(string title, string description, PPSpriteBundle iconSpriteBundle, string iconSprite) {
        // Info popups are placed at z 20, the same depth as the other popups this class creates
        // directly.
        InfoPopup popup = (InfoPopup)Instantiate(infoPopupPrototype, new Vector3(0f, 0f, 20f), Quaternion.identity);
        popup.title = title;
        popup.description = description;
        popup.iconSpriteBundle = iconSpriteBundle;
        popup.iconSprite = iconSprite;
        popup.gameObject.SetActive(true);
        return popup;
    }

    public ItemInfoPopup MakeItemInfo(Item item) {
        ItemInfoPopup popup = (ItemInfoPopup)Instantiate(itemInfoPopupPrototype, new Vector3(0f, 0f, 20f), Quaternion.identity);
        popup.item = item;
        popup.gameObject.SetActive(true);
        return popup;
    }

    public UnitInfoShortPopup MakeUnitShortInfo(CreatureMetadata creatureMetadata) {
        UnitInfoShortPopup unitInfoPopup = (UnitInfoShortPopup)Instantiate(unitInfoShortPopupPrototype, new Vector3(0f, 0f, 20f), Quaternion.identity);
        unitInfoPopup.creature = creatureMetadata;
        unitInfoPopup.gameObject.SetActive(true);
        return unitInfoPopup;
    }

    public Chat OpenChat() {
        return (Chat)Instantiate(chatPrototype, new Vector3(0f, 0f, 35f), Quaternion.identity);
    }

    /// <summary>
    /// The returned coroutine ends once the popup object is destroyed; the image caption is set
    /// only when a comment is given.
    /// </summary>
    public YieldInstruction ShowReward(string text, PPSpriteBundle spriteBundle, string sprite, string comment) {
        RewardPopup popup = (RewardPopup)Instantiate(rewardPopupPrototype);
        popup.SetText(text);
        popup.SetImage(spriteBundle, sprite);
        popup.OffsetImageToCenter();
        if (!string.IsNullOrEmpty(comment)) {
            popup.SetImageText(comment);
        }
        popup.gameObject.SetActive(true);
        return StartCoroutine(CheckObject(popup));
    }

    public YieldInstruction ShowItemReward(string text, Item item, PPSpriteBundle customBundle, string customIcon) {
        RewardPopup popup = (RewardPopup)Instantiate(rewardPopupPrototype);
        popup.SetText(text);
        // A custom icon takes precedence over the item's own icon; the hint always describes the
        // item itself.
        if (!string.IsNullOrEmpty(customIcon)) {
            popup.SetImage(customBundle, customIcon);
        } else {
            popup.SetImage(item.iconBundle, item.iconSprite);
        }
        popup.OffsetImageToCenter();
        popup.SetHint((p) => {
            ItemInfoPopup info = MakeItemInfo(item);
            // Moved 5 units toward negative z from where MakeItemInfo placed it, so it sits apart
            // from the reward popup that opened it.
            info.transform.Translate(0f, 0f, -5f);
        });
        popup.gameObject.SetActive(true);
        return StartCoroutine(CheckObject(popup));
    }

    public YieldInstruction ShowCreatureReward(string text, CreatureMetadata creature, int count) {
        RewardPopup popup = (RewardPopup)Instantiate(rewardPopupPrototype);
        popup.SetText(text);
        popup.SetImage(creature.iconSpriteBundle, creature.iconSprite);
        // The creature count is shown as the image caption; this variant does not centre the
        // image.
        popup.SetImageText(count.ToString());
        popup.SetHint((p) => {
            UnitInfoShortPopup info = MakeUnitShortInfo(creature);
            info.transform.Translate(0f, 0f, -5f);
        });
        popup.gameObject.SetActive(true);
        return StartCoroutine(CheckObject(popup));
    }

    /// <summary>
    /// Resolves the name through Spell.Find; an unknown or null name logs an error and returns
    /// null, which a caller's yield treats as a single-frame wait.
    /// </summary>
    public YieldInstruction ShowSpellInfo(string spell) {
        Spell item; 
        if (spell == null || (item = Spell.Find(spell)) == null) {
            Debug.LogError("No spell provided!");
            return null;
        }
        return ShowSpellInfo(item);
    }


    public YieldInstruction ShowSpellInfo(Spell spell) {
        if (spell == null) {
            Debug.LogError("No spell provided!");
            return null;
        }
        return ShowInfo(spell.title, spell.description, spell.iconSpriteBundle, spell.iconSprite);
    }


    public YieldInstruction ShowInfo(string title, string description, PPSpriteBundle iconSpriteBundle, string iconSprite) {
        InfoPopup popup = MakeInfo(title, description, iconSpriteBundle, iconSprite);
        return StartCoroutine(CheckObject(popup));
    }

    public YieldInstruction ShowSpellReward(string text, Spell spell) {
        if (spell == null) {
            Debug.LogError("No spell provided!");
            return null;
        }

        RewardPopup popup = (RewardPopup)Instantiate(rewardPopupPrototype);
        popup.SetText(text);
        popup.SetImage(spell.iconSpriteBundle, spell.iconSprite);
        popup.OffsetImageToCenter();
        popup.SetHint((p) => {
            InfoPopup info = MakeInfo(spell.title, spell.description, spell.iconSpriteBundle, spell.iconSprite);
            info.transform.Translate(0f, 0f, -5f);
        });
        popup.gameObject.SetActive(true);
        return StartCoroutine(CheckObject(popup));        
    }

    public YieldInstruction ShowMessage(string text) {
        // AlertPopup is created at depth 20, and the coroutine waits until it is destroyed.
        return StartCoroutine(CheckObject(AlertPopup.Create(20f, text)));
    }

    /// <summary>
    /// Does nothing while the hero is walking. It walks back to the previous node, or, when there
    /// is none (prevNode equals node), to the first active neighbour whose current event is missing
    /// or non-blocking, in the order the roads dictionary enumerates. Passing false for both flags
    /// means no events are fired when the hero arrives.
    /// </summary>
    public YieldInstruction StepBack() {
        if (_isMoving) {
            return null;
        }
        if (hero.prevNode == hero.node) {
            foreach (var road in hero.node.roads) {
                if (road.Key.isActive) {
                    var ev = road.Key.currentEvent;
                    if (ev == null || !ev.isBlocking) {
                        SetWalkingTarget(road.Key, false, false, false);
                        return StartCoroutine(MoveHero());
                    }
                }
            }
            // Every neighbour is inactive or blocked, so the hero does not move.
            return null;
        }
        SetWalkingTarget(hero.prevNode, false, false, false);
        return StartCoroutine(MoveHero());
    }

    /// <summary>
    /// Sentinel compared by reference in FireEvent; an event's Fire iterator yields it to pause
    /// until the player taps a node.
    /// </summary>
    public static readonly object WaitForNodeTap = new object();

    /// <summary>
    /// Disables controls and marks loading before starting the battle, so pending trigger loops and
    /// FireNode stop.
    /// </summary>
    public void LoadBattle(string levelName) {
        EnableMapControls(false);
        _loading = true;
        BattleScene.StartBattle(levelName);
    }

    public void LoadScreen(string levelName) {
        _loading = true;
        EnableMapControls(false);
        Loader.LoadLevel(levelName);
    }

    private void Update() {
        // Play time accumulates every frame while the map scene is loaded.
        Save.Current.Player.AdvancePlayTime(Time.deltaTime);
    }

    private IEnumerator Start() {
        Loader loader = Loader.FinishLoading();
        // Saving is suspended while the map loads; EnableMapControls turns it back on once the
        // control counter becomes positive.
        GlobalSingletonBehaviour<SaveManager>.current.storeEnabled = false;

        GlobalSingleton<PPSoundManager>.current.PlayMusic(ProductsManager.CurrentProduct.MusicTheme, true);

        // An inactive hero reference is treated as a template: a copy is made and placed under the
        // view without keeping world position.
        if (!hero.gameObject.activeInHierarchy) {
            hero = (WorldMapHero)Instantiate(hero);
            hero.transform.SetParent(view.transform, false);
            hero.map = view;
        }
        hero.Configure();
        script.map = this;

        heroMenuButton.Tap = OnHeroMenu;
        settingsMenuButton.Tap = OnSettingsMenu;

        view.Start();

        _nodeIndex = new Dictionary<string, Node>();
        _roads = new List<Road>();

        // The order matters: LoadNodes fills _nodes and finds _startNode, roads are registered in
        // those nodes' dictionaries, ConfigureNodes applies saved state, and ConfigureHero needs
        // both the index and the start node. At least one node must have isStartNode set, or the
        // next line throws.
        LoadNodes();
        // Make sure that we have working start node
        _startNode.startEnabled = true;
        ConfigureRoads();

        ConfigureNodes();
        ConfigureHero();

        // Subclass iterators are stepped by hand so their yielded values pass through this
        // coroutine and Start waits for them to finish.
        IEnumerator configureResult = OnConfigure();
        if (configureResult != null) {
            while (configureResult.MoveNext()) {
                yield return configureResult.Current;
            }
        }

        // Configure triggers run before roads and nodes are activated. A trigger runs only when
        // the save variable it names is true, and the script coroutine is started by name with the
        // trigger name as its argument and awaited.
        ScriptTrigger[] triggers = builder.triggers;
        if (triggers != null && triggers.Length > 0) {
            JObject variables = Save.Current.Variables.Data;
            for (int i = 0; i < triggers.Length; ++i) {
                if (_loading) {
                    break;
                }
                if (triggers[i].type != ScriptTriggerType.Configure) {
                    continue;
                }
                if (string.IsNullOrEmpty(triggers[i].trigger) || string.IsNullOrEmpty(triggers[i].script)) {
                    continue;
                }
                if (variables.Bool(triggers[i].trigger)) {
                    yield return script.StartCoroutine(triggers[i].script, triggers[i].trigger);
                }
            }
        }

        // Shows roads, activates nodes and focuses the view on the hero.
        Activate();

        // The same trigger list is filtered again for the Activate type; the value read here is
        // reused for the Start triggers further down.
        triggers = builder.triggers;
        if (triggers != null && triggers.Length > 0) {
            JObject variables = Save.Current.Variables.Data;
            for (int i = 0; i < triggers.Length; ++i) {
                if (_loading) {
                    break;
                }
                if (triggers[i].type != ScriptTriggerType.Activate) {
                    continue;
                }
                if (string.IsNullOrEmpty(triggers[i].trigger) || string.IsNullOrEmpty(triggers[i].script)) {
                    continue;
                }
                if (variables.Bool(triggers[i].trigger)) {
                    yield return script.StartCoroutine(triggers[i].script, triggers[i].trigger);
                }
            }
        }

        if (preloadSpriteBundles != null && preloadSpriteBundles.Length > 0) {
            // Bundles are preloaded from the last array entry to the first, and null slots are
            // skipped.
            for (int i = preloadSpriteBundles.Length - 1; i >= 0; --i) {
                if (preloadSpriteBundles[i] == null) {
                    continue;
                }
                preloadSpriteBundles[i].Preload();
            }
        }

        yield return null;

        // After a frame, unused textures are unloaded, and the loader is hidden only once both the
        // texture and sound managers have finished loading.
        GlobalSingleton<PPTextureManager>.current.UnloadUnusedTextures();
        while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading) {
            yield return null;
        }
        yield return loader.Hide();

        animateOpacity = true;
        // ShouldLevelUp returns a count, and one level-up popup is shown per level, each waiting
        // until it is destroyed before the next one opens.
        int levelUp = Save.Current.Player.ShouldLevelUp();
        for (int i = 0; i < levelUp; ++i) {
            Popup popup = (Popup)Instantiate(levelUpPopupPrototype, new Vector3(0f, 0f, 20f), Quaternion.identity);
            popup.gameObject.SetActive(true);
            while (popup) {
                yield return null;
            }
        }

        // Waits until every open popup, including ones that triggers opened, is closed.
        while (Popup.popupsCount > 0) {
            yield return null;
        }

        yield return StartCoroutine(ProcessNodeNotifications());

        IEnumerator startResult = OnStart();
        if (startResult != null) {
            while (startResult.MoveNext()) {
                yield return startResult.Current;
            }
        }

        if (triggers != null && triggers.Length > 0) {
            JObject variables = Save.Current.Variables.Data;
            for (int i = 0; i < triggers.Length; ++i) {
                if (_loading) {
                    break;
                }
                if (triggers[i].type != ScriptTriggerType.Start) {
                    continue;
                }
                if (string.IsNullOrEmpty(triggers[i].trigger) || string.IsNullOrEmpty(triggers[i].script)) {
                    continue;
                }
                if (variables.Bool(triggers[i].trigger)) {
                    yield return script.StartCoroutine(triggers[i].script, triggers[i].trigger);
                }
            }
        }

        if (_loading) {
            yield break;
        }

        // FireNode is started without waiting. Its FireEvent disables controls first, so the
        // enable at the end of Start only brings the counter from -1 back to 0. Controls turn on
        // when that event finishes. Ghost mode skips firing altogether.
        if (!Save.Current.Player.GhostMode) {
            StartCoroutine(FireNode(hero.node, false));
        }

        // The level-up count is read again here.
        levelUp = Save.Current.Player.ShouldLevelUp();
        for (int i = 0; i < levelUp; ++i) {
            Popup popup = (Popup)Instantiate(levelUpPopupPrototype, new Vector3(0f, 0f, 20f), Quaternion.identity);
            popup.gameObject.SetActive(true);
            while (popup) {
                yield return null;
            }
        }

        EnableMapControls(true);
    }

    /// <summary>
    /// Enables every node, turns on ghost mode (ConstructPath then ignores blocking events, and
    /// MoveHero ignores step stops and auto events), saves, and refreshes road visibility.
    /// </summary>
    public void UnlockMap() {
        foreach (var node in _nodes) {
            if (!node.isEnabled) {
                node.isEnabled = true;
            }
        }
        Save.Current.Player.GhostMode = true;
        Save.Current.Store();
        Refresh();
    }

    /// <summary>
    /// Unity's destroyed-object comparison makes this loop end on the frame after the popup is
    /// destroyed.
    /// </summary>
    private IEnumerator CheckObject(UnityEngine.Object obj) {
        while (obj) {
            yield return null;
        }
    }

    /// <summary>
    /// Validates each road and registers it in both end nodes' dictionaries, keyed by the opposite
    /// node. Roads with a missing end, roads that loop back to the same node, and a second road
    /// between a pair already linked in either direction are destroyed and left out of _roads.
    /// </summary>
    private void ConfigureRoads() {
        var roads = nodesContainer.GetComponentsInChildren<Road>();
        foreach (var road in roads) {
            if (road.from == null || road.to == null) {
                Transform parent = road.transform.parent;
                Debug.LogWarning("Empty road " + road.name + " in " + (parent ? parent.name : "root"));
                GameObject.Destroy(road.gameObject);
                continue;
            }
            if (road.to == road.from) {
                Debug.LogWarning("Loopback road " + road.name + "(" + road.from.name + ")");
                GameObject.Destroy(road.gameObject);
                continue;
            }
            
            Road dummy;

            // Both lookups finish before either insert, so a road rejected by the second check is
            // never half-registered.
            bool addTo = false;
            bool addFrom = false;

            if (road.from.roads.TryGetValue(road.to, out dummy)) {
                // An entry that is this same road is accepted without re-adding it.
                if (dummy != road) {
                    Debug.LogWarning("Duplicate road " + road.name + " from " + road.from.name + " to " + road.to.name);
                    GameObject.Destroy(road.gameObject);
                    continue;
                }
            } else {
                addTo = true;
            }

            if (road.to.roads.TryGetValue(road.from, out dummy)) {
                if (dummy != road) {
                    Debug.LogWarning("Duplicate road " + road.name + " from " + road.to.name + " to " + road.from.name);
                    GameObject.Destroy(road.gameObject);
                    continue;
                }
            } else {
                addFrom = true;
            }

            if (addTo) {
                road.from.roads[road.to] = road;
            }
            if (addFrom) {
                road.to.roads[road.from] = road;
            }

            Transform transform = road.transform;
            Vector3 position = transform.position;
            // Roads sit at z 110, ten units beyond the nodes' z 100.
            position.z = 110f; // Road depth
            transform.position = position;

            road.scene = this;
            _roads.Add(road);
        }        
    }


    private void LoadNodes() {
        // Collects only active Node components under the container; when several are marked as
        // start nodes, the last one found wins.
        _nodes = nodesContainer.GetComponentsInChildren<Node>();

        foreach (var node in _nodes) {
            _nodeIndex[node.name] = node;

            Transform transform = node.transform;
            Vector3 position = transform.position;
            position.z = 100f; // Node depth
            transform.position = position;

            if (node.isStartNode) {
                _startNode = node;
            }
        }
    }

    private void ConfigureNodes() {
        // Saved node data is looked up by node name; a node with no saved entry keeps its scene
        // settings.
        JObject theNodes = Save.Current.WorldMap.data.Object("nodes");

        foreach (var node in _nodes) {
            node.map = this;
            if (node.button) {
                // Every node button is routed through OnNodeTap, which needs the Node on the
                // button's GameObject.
                node.button.Tap = OnNodeTap;
            }
            JObject nodeData = theNodes.Object(node.name);
            if (nodeData != null) {
                node.Configure(nodeData);
            }
        }
    }

    /// <summary>
    /// Restores the hero to the saved node, or to the start node when the name is empty or unknown.
    /// The previous node is restored only when the saved node was found; otherwise it is passed as
    /// null.
    /// </summary>
    private void ConfigureHero() {
        Node heroNode = null;
        Node heroNodePrev = null;
        string nodeName = Save.Current.WorldMap.data.String("heroNode");
        if (!string.IsNullOrEmpty(nodeName)) {
            heroNode = FindNode(nodeName);
        }
        if (heroNode == null) {
            heroNode = _startNode;
        } else {
            nodeName = Save.Current.WorldMap.data.String("heroNodePrev");
            if (!string.IsNullOrEmpty(nodeName)) {
                heroNodePrev = FindNode(nodeName);
            }
        }
        hero.SetNode(heroNode, heroNodePrev, true);
        hero.position = heroNode.transform.position;
        hero.SetIdle();
    }

    /// <summary>
    /// For each event of each node, saved notifications are handled oldest first, each one fully
    /// processed before it is removed, and then the key is deleted. The save is stored and the map
    /// refreshed only if at least one notification was handled. The after-notify hook runs in every
    /// case.
    /// </summary>
    private IEnumerator ProcessNodeNotifications() {
        bool hasUpdate = false;
        foreach (var node in _nodes) {
            foreach (var item in node.events) {
                JObject eventData = Save.Current.WorldMap.data.Object("nodes").Object(node.name).Object("events").Object(item.Key);
                JArray notifications = eventData.Array("notifications");
                while (notifications != null && notifications.Count > 0) {
                    hasUpdate = true;
                    IEnumerator notify = item.Value.ProcessNotification(notifications[0]);
                    if (notify != null) {
                        while (notify.MoveNext()) {
                            yield return notify.Current;
                        }
                    }
                    notifications.RemoveAt(0);
                }
                if (eventData != null) {
                    eventData.Remove("notifications");
                }
            }
        }
        if (hasUpdate) {
            Save.Current.Store();
            Refresh();
        }

        IEnumerator afterResult = OnAfterNotifyEvents();
        if (afterResult != null) {
            while (afterResult.MoveNext()) {
                yield return afterResult.Current;
            }
        }
    }

    /// <summary>
    /// Unlike Refresh, only turns roads on: a road is shown when both of its ends are enabled, and
    /// it is never hidden here.
    /// </summary>
    private void Activate() {
        foreach (Road road in _roads) {
            if (road.from.isEnabled && road.to.isEnabled) {
                road.isVisible = true;
            }
        }

        ProcessNodes(true);

        view.Focus(hero.position);
    }

    /// <summary>
    /// Sets road visibility both ways, then refreshes nodes without re-activating them.
    /// </summary>
    public void Refresh() {
        foreach (Road road in _roads) {
            road.isVisible = road.from.isEnabled && road.to.isEnabled;
        }
        ProcessNodes(false);
    }


    /// <summary>
    /// Disabled nodes ignore taps. A pending WaitForNodeTap takes the tap first, and trial builds
    /// show the purchase popup for nodes not available in the demo. A tap while walking only
    /// replaces _walkingTarget, which MoveHero reads at the next node. Tapping the hero's own node
    /// clears the indicator and fires its event, passable ones included.
    /// </summary>
    public void TapNode(Node node) {
        if (!node.isEnabled) {
            return;
        }
        if (_waitForNodeTap) {
            _waitForNodeTap = false;
            tappedNode = node;
            return;
        }
        if (!node.availableInDemo && Game.IsTrial) {
            var popup = (BuyGamePopup)Instantiate(buyGamePopupPrototype, new Vector3(0f, 0f, 20f), Quaternion.identity);
            popup.gameObject.SetActive(true);
            return;
        }
        if (_mapControlsEnabled || _isMoving) {
            SetWalkingTarget(node, true, true, true);
        }
        if (!_mapControlsEnabled) {
            return;
        }
        if (node != hero.node && !_isMoving) {
            StartCoroutine(MoveHero());
        } else {
            if (_walkingTargetIndicator) {
                Destroy(_walkingTargetIndicator);
                _walkingTargetIndicator = null;
            }
            if (node != null && node.currentEvent != null) {
                StartCoroutine(FireNode(node, true));
            }
        }
    }

    protected void EnableMapControls(bool enable) { EnableMapControls(enable, false); }
    protected void EnableMapControls(bool enable, bool leaveView) {
        // Calls must balance: two disables need two enables before controls return. Saving follows
        // the same counter.
        _mapControlsEnabledCounter += !enable ? -1 : 1;
        if (leaveView) {
            _mapViewEnabledCounter += !enable ? -1 : 1;
        }
        bool doEnable = _mapControlsEnabledCounter > 0;
        GlobalSingletonBehaviour<SaveManager>.current.storeEnabled = doEnable;
        // Buttons are switched only when the enabled state actually changes.
        if (_mapControlsEnabled != doEnable) {
            _mapControlsEnabled = doEnable;
            heroMenuButton.ShouldReceiveInput = doEnable;
            settingsMenuButton.ShouldReceiveInput = doEnable;
        }
    }

    /// <summary>
    /// Overridable hooks that do nothing by default. A non-null iterator returned by a subclass is
    /// stepped to the end by its caller, inside the calling coroutine.
    /// </summary>
    protected virtual IEnumerator OnConfigure() {
        return null;
    }

    protected virtual IEnumerator OnStart() {
        return null;
    }

    protected virtual IEnumerator OnAfterFireEvent(NodeEvent nodeEvent) {
        return null;
    }

    protected virtual IEnumerator OnAfterNotifyEvents() {
        return null;
    }

    protected virtual IEnumerator OnNodeStep(Node node, Node targetNode) {
        return null;
    }

    /// <summary>
    /// Finds the rightmost enabled node, starting from 0 so nodes at x 0 or less never set the
    /// limit, and passes its x to the view. When the limit grows past a previous non-zero value,
    /// the view pans there. Example: the previous limit is 800 and a node at 1200 becomes enabled,
    /// so the view moves to that node.
    /// </summary>
    private void ProcessNodes(bool initial) {
        float maxx = 0f;
        Node rightMostNode = null;
        for (int i = 0; i < _nodes.Length; ++i) {
            Node node = _nodes[i];
            if (node.isEnabled && node.transform.position.x > maxx) {
                maxx = node.transform.position.x;
                rightMostNode = node;
            }
            if (initial) {
                node.Activate();
            } else {
                node.Refresh();
            }
        }
        view.SetLimit(maxx);
        if (view.limitVisibleArea && _mapXLimit != 0f && maxx > _mapXLimit && rightMostNode != null) {
            view.MoveTo(rightMostNode.transform.position, false);
        }
        _mapXLimit = maxx;
    }

    /// <summary>
    /// Menu buttons do nothing while map controls are off.
    /// </summary>
    private void OnHeroMenu(PPButtonBase button) {
        if (!_mapControlsEnabled) {
            return;
        }

        HeroPopup popup = (HeroPopup)Instantiate(heroPopupPrototype, new Vector3(0f, 0f, 20f), Quaternion.identity);
        popup.gameObject.SetActive(true);
    }

    private void OnSettingsMenu(PPButtonBase obj) {
        if (!_mapControlsEnabled) {
            return;
        }

        SettingsPopup popup = SettingsPopup.Create(20f);
        popup.gameObject.SetActive(true);
    }

    private void OnNodeTap(PPButtonBase button) {
        TapNode(button.GetComponent<Node>());
    }

    /// <summary>
    /// Fires auto-activated events on the node one after another. With openPassable false, passable
    /// events are skipped. The loop ends when loading starts, when an event sets stopExecution, or
    /// when the node's currentEvent is the same object after firing. It returns at once while the
    /// hero is walking.
    /// </summary>
    private IEnumerator FireNode(Node node, bool openPassable) {
        if (node == null || _isMoving) {
            yield break;
        }
        var ev = node.currentEvent;
        int count = 0;
        while (!_loading && ev != null && ev.isAutoActivated && (openPassable || !ev.isPassable)) {
            count++;
            ev.stopExecution = false;
            yield return StartCoroutine(FireEvent(ev));
            if (ev.stopExecution) {
                break;
            }
            var newEv = node.currentEvent; 
            if (newEv == ev) {
                break;
            }
            ev = newEv;
        }
    }

    /// <summary>
    /// Sets the static NodeEvent.current and disables controls for the whole event, including the
    /// after-fire hook.
    /// </summary>
    private IEnumerator FireEvent(NodeEvent nodeEvent) {
        EnableMapControls(false);
        NodeEvent.current = nodeEvent;
        var resultFire = nodeEvent.Fire();
        if (resultFire != null) {
            while (resultFire.MoveNext()) {
                var result = resultFire.Current;
                // Waits until TapNode clears the flag and fills tappedNode, then yields the
                // sentinel itself too, which costs one more frame.
                if (result == WaitForNodeTap) {
                    _waitForNodeTap = true;
                    tappedNode = null;
                    while (_waitForNodeTap) {
                        yield return null;
                    }
                }
                yield return result;
            }
        }
        // Saves and refreshes after every event, so state changes it made become visible and
        // persistent.
        tappedNode = null;
        NodeEvent.current = null;
        Save.Current.Store();
        Refresh();

        var resultAfter = OnAfterFireEvent(nodeEvent);
        if (resultAfter != null) {
            while (resultAfter.MoveNext()) {
                yield return resultAfter.Current;
            }
        }
        EnableMapControls(true);

        // A gotoNode set during the event is consumed once and tapped after the re-enable, so
        // TapNode sees the restored control state.
        Node gotoNode = this.gotoNode;
        this.gotoNode = null;
        if (gotoNode) {
            TapNode(gotoNode);
        }
    }

    /// <summary>
    /// Shared search state: _marks maps each reached node to the node it was reached from, with the
    /// start mapped to null. It stays filled after a successful search for MoveHero to read.
    /// </summary>
    private Dictionary<Node, Node> _marks = new Dictionary<Node, Node>();
    private Queue<Node> _queue = new Queue<Node>();
    private Stack<Node> _route = new Stack<Node>();

    /// <summary>
    /// Breadth-first search over roads, expanding only enabled nodes; the target is matched before
    /// the enabled check. Example: with roads A–B and B–C and the hero at A, B is marked from A,
    /// then C is found from B, so following marks from C gives C, B. On failure the marks are
    /// cleared and false is returned.
    /// </summary>
    private bool ConstructPath(Node target) {
        bool found = false;
        _marks[hero.node] = null;
        var ev = hero.node.currentEvent;
        // Outside ghost mode, a blocking event on a node the hero walked into allows only a
        // retreat: the search starts from the previous node, which must be enabled.
        if (ev != null && !Save.Current.Player.GhostMode && ev.isBlocking && hero.node != hero.prevNode) {
            if (!hero.prevNode.isEnabled) {
                return false;
            }
            _marks[hero.prevNode] = hero.node;
            if (target == hero.prevNode) {
                found = true;
            } else {
                _queue.Enqueue(hero.prevNode);
            }
        } else {
            _queue.Enqueue(hero.node);
        }
        while (_queue.Count > 0) {
            Node cur = _queue.Dequeue();
            foreach (var node in cur.roads) {
                if (node.Key == target) {
                    _marks[target] = cur;
                    found = true;
                    break;
                }
                if (node.Key.isEnabled && !_marks.ContainsKey(node.Key)) {
                    _marks[node.Key] = cur;
                    _queue.Enqueue(node.Key);
                }
            }
            if (found) {
                break;
            }
        }
        _queue.Clear();
        if (!found) {
            _marks.Clear();
            return false;
        }
        return true;
    }
    private bool _walkingSetPrevNode;
    private bool _walkingActivateEvents;
    private GameObject _walkingTargetIndicator;
    /// <summary>
    /// Always records the step flags. Re-targeting the same node only adds a missing indicator when
    /// asked; a new target replaces the old indicator. The indicator sits 0.1 below the node's z,
    /// and only when a prototype is set.
    /// </summary>
    void SetWalkingTarget(Node target, bool show, bool setPrevNode, bool activateEvents) {
        _walkingSetPrevNode = setPrevNode;
        _walkingActivateEvents = activateEvents;

        if (_walkingTarget == target) {
            if (show && !_walkingTargetIndicator) {
                Vector3 position = target.transform.position;
                position.z -= 0.1f;
                if (moveTargetPrototype) {
                    _walkingTargetIndicator = (GameObject)Instantiate(moveTargetPrototype, position, Quaternion.identity);
                    _walkingTargetIndicator.SetActive(true);
                }
            }
            return;
        }

        if (_walkingTargetIndicator) {
            Destroy(_walkingTargetIndicator);
            _walkingTargetIndicator = null;
        }

        _walkingTarget = target;
        if (show && target) {
            Vector3 position = target.transform.position;
            position.z -= 0.1f;
            if (moveTargetPrototype) {
                _walkingTargetIndicator = (GameObject)Instantiate(moveTargetPrototype, position, Quaternion.identity);
                _walkingTargetIndicator.SetActive(true);
            }
        }
    }

    private Node _walkingTarget;

    private bool _isMoving;
    /// <summary>
    /// Walks the route node by node. After each node it may stop early for events, or switch to a
    /// target tapped during the walk. It then saves the hero's node names, runs any step hook and
    /// fires events on arrival. Controls stay disabled with leaveView throughout.
    /// </summary>
    private IEnumerator MoveHero() {
        _isMoving = true;
        var target = _walkingTarget;
        bool setPrevNode = _walkingSetPrevNode;
        bool activateEvents = _walkingActivateEvents;
        _walkingTarget = null;

        if (!ConstructPath(target)) {
            _isMoving = false;
            if (_walkingTargetIndicator) {
                Destroy(_walkingTargetIndicator);
                _walkingTargetIndicator = null;
            }
            yield break;
        }

        _route.Clear();
        Node node = target;
        // Following the marks back from the target and pushing onto a stack makes Pop return the
        // nodes from the hero outward.
        while (node != hero.node) {
            _route.Push(node);
            node = _marks[node];
        }

        _marks.Clear();

        float distance = 0f;

        EnableMapControls(false, true);

        if (hero.node != null) {
            hero.node.SetHasHero(false);
        }

        // Long routes walk faster. Example: with moveSpeedupNodeCount 3, a five-node route gives 1
        // + 0.2 × 2 = 1.4, then capped at moveSpeedup. A route with fewer nodes than the count
        // uses 1.
        float timeFactor = _route.Count >= moveSpeedupNodeCount ? 1f + (0.2f) * (_route.Count - moveSpeedupNodeCount) : 1f;
        timeFactor = Mathf.Min(timeFactor, moveSpeedup);

        hero.SetWalking(timeFactor);

        IEnumerator customEvent = null;

        while (_route.Count > 0) {
            Node from = hero.node;
            Node to = _route.Pop();

            // Consecutive route nodes come from road links, so this lookup finds the connecting
            // road.
            Road road = from.roads[to];

            Vector2 fromPos = (Vector2)road.from.transform.position;

            // Starting from the road's from end, baked points are walked from the last index down
            // to 0; from the other end, from 0 up. Points are offsets from the from node's
            // position.
            int start = road.from == from ? road.bakedPath.Length - 1 : 0;
            int end = road.from == from ? -1 : road.bakedPath.Length;
            int increment = road.from == from ? -1 : 1;

            int i = start;
            float roadDistance = 0f;
            float segmentLength = 0f;
            while (true) {
                distance += hero.speed * Time.deltaTime * timeFactor;
                bool done = false;
                bool newSegment = false;
                // Advances whole segments until the walked distance fits inside the covered
                // length; passing the last point ends the road, and the leftover distance carries
                // onto the next road.
                while (distance > roadDistance) {
                    newSegment = true;
                    i += increment;
                    if (i == end) {
                        done = true;
                        break;
                    }
                    segmentLength = (road.bakedPath[i] - road.bakedPath[i - increment]).magnitude;
                    roadDistance += segmentLength;
                }
                if (done) {
                    distance -= roadDistance;
                    break;
                }
                // Still on the first point only when no distance was gained this frame.
                if (i == start) {
                    yield return null;
                    continue;
                }
                if (newSegment) {
                    hero.SetDirection(road.bakedPath[i] - road.bakedPath[i - increment]);
                }
                // Interpolates back from point i toward the previous point. Example: with 10-unit
                // segments and distance 14, i ends on the second segment with roadDistance 20, so
                // t = (20 − 14) / 10 = 0.6, which puts the hero 4 units into that segment.
                hero.position = fromPos + Vector2.Lerp(road.bakedPath[i], road.bakedPath[i - increment], (roadDistance - distance) / segmentLength);
                yield return null;
            }
            // Snaps to the node to remove interpolation error before updating the hero's node.
            hero.position = (Vector2)to.transform.position;
            hero.SetNode(to, setPrevNode ? hero.node : null, false);

            yield return null;

            // Outside ghost mode, the walk stops at a node whose step hook returns an iterator, or
            // whose current event is blocking or is non-passable and auto-activated.
            if (!Save.Current.Player.GhostMode) {
                customEvent = OnNodeStep(to, target);
                if (customEvent != null) {
                    break;
                }
                if (to.currentEvent != null && ((!to.currentEvent.isPassable && to.currentEvent.isAutoActivated) || to.currentEvent.isBlocking)) {
                    break;
                }
            }

            // A target tapped during the walk replaces the rest of the route, searched again from
            // the current node. If no path is found, the old route continues with its old flags.
            target = _walkingTarget;
            _walkingTarget = null;

            if (target != null) {
                if (ConstructPath(target)) {
                    setPrevNode = _walkingSetPrevNode;
                    activateEvents = _walkingActivateEvents;
                    _route.Clear();
                    node = target;
                    while (node != hero.node) {
                        _route.Push(node);
                        node = _marks[node];
                    }

                    _marks.Clear();

                    distance = 0f;
                    timeFactor = _route.Count >= moveSpeedupNodeCount ? 1f + (0.2f) * (_route.Count - moveSpeedupNodeCount) : 1f;
                    timeFactor = Mathf.Min(timeFactor, moveSpeedup);
                    hero.SetWalking(timeFactor);
                }
            }
        }
        if (hero.node != null) {
            hero.node.SetHasHero(true);
        }
        // Only updates the save data in memory; it is written to storage by a later Store call.
        Save.Current.WorldMap.data["heroNodePrev"] = hero.prevNode.name;
        Save.Current.WorldMap.data["heroNode"] = hero.node.name;

        hero.SetIdle();
        // Cleared before FireNode starts, because FireNode returns at once while _isMoving is
        // true.
        _isMoving = false;
        _walkingTarget = null;
        if (_walkingTargetIndicator) {
            Destroy(_walkingTargetIndicator);
            _walkingTargetIndicator = null;
        }
        if (customEvent != null) {
            while (customEvent.MoveNext()) {
                yield return customEvent.Current;
            }
        }

        // Only tap-driven walks fire events on arrival, passable ones included. FireEvent's
        // disable runs before the enable below, so controls stay off until the event finishes.
        if (activateEvents && !Save.Current.Player.GhostMode) {
            StartCoroutine(FireNode(hero.node, true));
        }

        EnableMapControls(true, true);
    }
}
