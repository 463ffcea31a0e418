/*
 * Base for permanent creature traits: each one builds a single effect, accepts every stack, and
 * supplies no cookie, so nothing tracks turns or expiry for it.
 */
using UnityEngine;
using LitJson;
using RalteNex;
using Braveland;
using Braveland.Battle;

public abstract class CreatureFeature : CreatureScript, ICreatureStackEffectBuilder {

    public abstract CreatureStackEffect CreateEffect();

    bool ICreatureStackEffectBuilder.CanAffect(CreatureStack stack) {
        return true;
    }

    CreatureStackEffectCookie ICreatureStackEffectBuilder.CreateEffectCookie() {
        return null;
    }
}
