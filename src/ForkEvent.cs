using System;
using System.Collections;
using LitJson;
using UnityEngine;

/// <summary>
/// A fork in the road. After its intro script the player taps the node of one branch (the node
/// must be enabled so the tap reaches the map); the choice is saved, the chosen branch's nodes
/// and events are enabled and its disableNodes switched off, the branch's select script runs, the
/// branch's effect is shown and the hero walks into the branch. The event then disables itself.
/// </summary>
public class ForkEvent : NodeEvent {
	public const string ChoiceKey = "choice";
	const float EffectFadeTime = 0.5f;

	[Serializable]
	public class Branch {
		/// <summary>The node the player taps to take this branch; the hero walks there.</summary>
		public Node node;
		[WorldMapEvent(typeof(ForkEvent))]
		public string onSelect;
		public Node[] enableNodes;
		public NodeEvent[] enableEvents;
		public Node[] disableNodes;
		/// <summary>
		/// Shown once the branch is taken (e.g. the road that closes behind it); kept outside
		/// the event's own visuals, which hide when the event is disabled.
		/// </summary>
		public PPOpacityController effect;
	}

	[WorldMapEvent(typeof(ForkEvent))]
	public string onFire;
	public Branch[] branches;

	/// <summary>
	/// Set by a select script that calls ShowEffect itself, at the moment it chooses; otherwise
	/// the effect appears as soon as the select script starts.
	/// </summary>
	[NonSerialized]
	public bool showEffectManual;

	bool _effectShown;

	/// <summary>The index of the branch taken, or -1 while the fork is open.</summary>
	public int choice {
		get { return config == null ? -1 : config.Int(ChoiceKey, -1); }
	}

	public override void Configure(JObject config) {
		base.Configure(config);
		RefreshEffects();
	}

	protected override void Start() {
		base.Start();
		RefreshEffects();
	}

	public override IEnumerator Fire() {
		WorldMap map = node.map;
		if (!String.IsNullOrEmpty(onFire)) {
			yield return map.script.StartCoroutine(onFire, this);
		}
		if (branches == null || branches.Length == 0) {
			isEnabled = false;
			yield break;
		}
		// Taps on any other node than a branch's are ignored and the fork asks again.
		int chosen = -1;
		while (chosen < 0) {
			yield return WorldMap.WaitForNodeTap;
			Node tapped = map.tappedNode;
			for (int i = 0; i < branches.Length; i++) {
				if (branches[i] != null && branches[i].node != null && branches[i].node == tapped) {
					chosen = i;
					break;
				}
			}
		}
		Branch branch = branches[chosen];
		configW[ChoiceKey] = chosen;
		isEnabled = false;
		SetNodesEnabled(branch.enableNodes, true);
		SetNodesEnabled(branch.disableNodes, false);
		if (branch.enableEvents != null) {
			foreach (NodeEvent evt in branch.enableEvents) {
				if (evt != null) {
					evt.isEnabled = true;
				}
			}
		}
		_effectShown = false;
		showEffectManual = false;
		Coroutine select = null;
		if (!String.IsNullOrEmpty(branch.onSelect)) {
			// The script's first step runs now, so a script that takes the effect over has set
			// showEffectManual before the check below.
			select = map.script.StartCoroutine(branch.onSelect, this);
		}
		if (!showEffectManual) {
			ShowEffect();
		}
		if (select != null) {
			yield return select;
		}
		map.gotoNode = branch.node;
	}

	/// <summary>Fades in the effect of the branch taken; later calls do nothing.</summary>
	public void ShowEffect() {
		if (_effectShown) {
			return;
		}
		_effectShown = true;
		PPOpacityController effect = GetEffect(choice);
		if (effect != null) {
			StartCoroutine(FadeInEffect(effect));
		}
	}

	IEnumerator FadeInEffect(PPOpacityController effect) {
		for (float time = 0f; time < EffectFadeTime; time += Time.deltaTime) {
			effect.opacity = time / EffectFadeTime;
			yield return null;
		}
		effect.opacity = 1f;
	}

	/// <summary>A fork taken earlier shows its branch's effect at once; the others stay hidden.</summary>
	void RefreshEffects() {
		if (branches == null) {
			return;
		}
		int chosen = choice;
		for (int i = 0; i < branches.Length; i++) {
			PPOpacityController effect = GetEffect(i);
			if (effect != null) {
				effect.opacity = i == chosen ? 1f : 0f;
			}
		}
		_effectShown = chosen >= 0;
	}

	PPOpacityController GetEffect(int index) {
		if (branches == null || index < 0 || index >= branches.Length || branches[index] == null) {
			return null;
		}
		return branches[index].effect;
	}

	static void SetNodesEnabled(Node[] nodes, bool enabled) {
		if (nodes == null) {
			return;
		}
		foreach (Node node in nodes) {
			if (node != null) {
				node.isEnabled = enabled;
			}
		}
	}
}
