/*
 * Supplies the fixed defaults that feature effects share: no id, always active, mechanics type and
 * no indication, so subclasses override only the hooks they change. The generic variant also keeps
 * the feature that created it, reachable through data.
 */
using UnityEngine;
using RalteNex;
using Braveland.Battle;

public abstract class CreatureFeatureEffect : CreatureStackEffect {
    public override string id {
        get { return null; }
    }

    public override bool isActive {
        get { return true; }
    }

    public override CreatureStackEffectType type {
        get { return CreatureStackEffectType.Mechanics; }
    }

    public override CreatureStackEffectIndication GetIndication() {
        return CreatureStackEffectIndication.None;
    }
}

public abstract class CreatureFeatureEffect<T> : CreatureFeatureEffect where T : CreatureFeature {
    public CreatureFeatureEffect(T data) {
        this.data = data;
    }

    protected T data { get; private set; }
}
