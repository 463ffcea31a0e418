/// <summary>
/// The phase of the world map's start in which a ScriptTrigger runs: Configure before the nodes
/// are activated, Activate right after, Start once the map is shown and the loader hidden.
/// </summary>
public enum ScriptTriggerType {
	Configure,
	Activate,
	Start
}

/// <summary>
/// A world map start hook: when the save's variable named <see cref="trigger"/> is set, the
/// coroutine named <see cref="script"/> runs on the map's WorldMapScript with the trigger name as
/// its argument, in the phase given by <see cref="type"/>. Entries with no trigger or no script
/// are skipped.
/// </summary>
[System.Serializable]
public class ScriptTrigger {
	public ScriptTriggerType type;
	public string trigger;
	public string script;
}
