/*
 * Holds the trigger array that WorldMapSceneBuilder copies on Awake.
 */
using UnityEngine;

public class WorldMapScriptTriggers : MonoBehaviour
{
    public ScriptTrigger[] triggers;
}
