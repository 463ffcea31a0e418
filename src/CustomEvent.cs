using System;
using System.Collections;
using LitJson;

/// <summary>
/// Map node event that runs an optional script, which may call Cancel to abort and step the hero
/// back. Otherwise it disables itself unless stayEnabled is set and enables every configured node
/// and event, skipping null entries. _cancel is reset at the start of each Fire.
/// </summary>
public class CustomEvent : NodeEvent {
    [WorldMapEvent(typeof(CustomEvent))]
    public string onFire;
    public Node[] enableNodes;
    public NodeEvent[] enableEvents;
    public bool stayEnabled;

    private bool _cancel;

    public override IEnumerator Fire() {
        _cancel = false;
        if (!String.IsNullOrEmpty(onFire)) {
            yield return WorldMap.current.script.StartCoroutine(onFire, this);
        }
        if (_cancel) {
            stopExecution = true;
            node.map.StepBack();
            yield break;
        }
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
    
    public void Cancel() {
        _cancel = true;
    }
}
