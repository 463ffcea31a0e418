/*
 * On Awake, points the world map at this builder, its script, its nodes container, and copies
 * triggers from a WorldMapScriptTriggers component when present. The view and camera are filled in
 * only where none is set.
 */
using Braveland.ArmyData;
using Braveland.GameData;
using UnityEngine;
using RalteNex;

public class WorldMapSceneBuilder : MonoBehaviour
{
    public WorldMap map;
    public WorldMapView view;
    public Camera worldCamera;
    public WorldMapScript script;
    public Transform nodes;
    [System.NonSerialized]
    public ScriptTrigger[] triggers;

    public float minRareTime;
    public float maxRareTime;
    public float rarePlaySpeed = 1.0f;

    protected virtual void Awake()
    {
        var t = GetComponent<WorldMapScriptTriggers>();
        if (t)
            triggers = t.triggers;
        map.builder = this;
        map.script = script;
        map.nodesContainer = nodes;
        if (view && !map.view)
            map.view = view;
        if (view && !view.worldCamera)
            view.worldCamera = worldCamera;
    }
}
