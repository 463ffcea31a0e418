/*
 * Item bonuses aimed at one creature type on one side. Each is a builder whose CanAffect matches
 * the stack's player side and creature class name. ItemEffect itself gives empty virtual hooks and
 * builds a cookieless wrapper effect that forwards every attribute and damage hook to the builder,
 * passing its own target along, so a subclass overrides only the hook it needs.
 */
using UnityEngine;
using Braveland.Battle;
using Braveland;
using RalteNex;

/// <summary>
/// Adds value percent to the damage factor: value 15 adds 0.15.
/// </summary>
public class CreatureDamageItemEffect : ItemEffect {
    public int value;

    [CreatureType]
    public string creatureType;
    public PlayerSide side = PlayerSide.Player;

    public override bool CanAffect(CreatureStack stack) {
        // Subclasses replace the base player-side check instead of adding to it, which is how an
        // enemy-side bonus such as the weakness effect can apply.
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        attributes.damageFactor += 0.01f * value;
    }
}

public class CreatureCriticalDamageItemEffect : ItemEffect {
    public int value;

    [CreatureType]
    public string creatureType;
    public PlayerSide side = PlayerSide.Player;

    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    /// <summary>
    /// Only critical hits grow: value 50 turns a critical hit of 30 into 30 + round(15) = 45, and
    /// other hits pass unchanged.
    /// </summary>
    public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ref int value) {
        if (critical) {
            value += Mathf.RoundToInt(value * (0.01f * this.value));
        }
    }
}

public class CreatureCriticalChanceItemEffect : ItemEffect {
    [CreatureType]
    public string creatureType;
    public PlayerSide side = PlayerSide.Player;

    public float factor = 2.0f;

    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage) {
        // Scales the critical percent in the damage input: with factor 2, 15 becomes 30; with
        // factor 1.5, 7 gives 10.5, which Mathf.RoundToInt rounds to the even value 10.
        damage.criticalPercent = Mathf.RoundToInt(damage.criticalPercent * factor);
    }
}

public class CreatureDefenseItemEffect : ItemEffect {
    public CreatureDefenseItemEffectType type;
    public int value;

    [CreatureType]
    public string creatureType;
    public PlayerSide side = PlayerSide.Player;

    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        // Enemy raises both defenses, while Physical and Magical each raise only their own; any
        // other type adds nothing.
        if (type == CreatureDefenseItemEffectType.Enemy || type == CreatureDefenseItemEffectType.Physical) {
            attributes.physicalDefense += value;
        }

        if (type == CreatureDefenseItemEffectType.Enemy || type == CreatureDefenseItemEffectType.Magical) {
            attributes.magicalDefense += value;
        }
    }
}

public class CreatureHitPointsItemEffect : ItemEffect {
    public int percent;

    [CreatureType]
    public string creatureType;
    public PlayerSide side = PlayerSide.Player;

    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        // With percent 20, 50 hit points become 60; percent -100 would give 0, which the Max
        // raises to 1.
        attributes.maxHitPoints = Mathf.Max(1, attributes.maxHitPoints + Mathf.RoundToInt(attributes.maxHitPoints * (0.01f * percent)));
    }
}

public class CreatureSpeedItemEffect : ItemEffect {
    public int value;

    [CreatureType]
    public string creatureType;
    public PlayerSide side = PlayerSide.Player;

    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        // The value is added as is, so a negative value lowers speed with no floor here.
        attributes.speed += value;
    }
}

public class CreatureInitiativeItemEffect : ItemEffect {
    public int value;

    [CreatureType]
    public string creatureType;
    public PlayerSide side = PlayerSide.Player;

    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        attributes.initiative += value;
    }
}

public class CreatureDamageWeaknessItemEffect : ItemEffect {
    public int value;

    [CreatureType]
    public string creatureType;
    /// <summary>
    /// Defaults to the enemy side, so it weakens enemy stacks of the chosen type.
    /// </summary>
    public PlayerSide side = PlayerSide.Enemy;

    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    public override void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ref int value) {
        // Only positive damage grows, using integer math: value 25 turns 40 into 50, and 7 into
        // 875 / 100 = 8 after truncation.
        if (value > 0) {
            value = value * (100 + this.value) / 100;
        }
    }
}

public class ItemEffect : CreatureStackEffectBuilder {
    public override bool CanAffect(CreatureStack stack) {
        // Default filter for subclasses that do not override it: only stacks on the player side.
        return stack.player.side == PlayerSide.Player;
    }

    public virtual void Affect(CreatureStack target, CreatureAttributes attributes) {}
    public virtual void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ref int value) {}
    public virtual void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ref int value) {}
    public virtual void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage) {}
    public virtual void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage) {}

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie() {
        // No cookie is made, so nothing counts turns or expires for this effect here.
        return null;
    }

    private class Effect : CreatureStackEffect {
        private string _id;
        private ItemEffect _effect;

        public Effect(ItemEffect effect) {
            // The id is the builder's className unless it is blank; the fallback is the name of
            // this wrapper's own runtime type.
            _id = effect.className.IfWhiteSpace(GetType().Name);
            _effect = effect;
        }

        public override string id {
            get { return _id; }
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

        public override void Affect(CreatureAttributes attributes) {
            // Passes the effect's own target along, which the builder's hooks receive as their
            // first argument.
            _effect.Affect(target, attributes);
        }

        /// <summary>
        /// The damage hooks forward their ref parameters, so the builder's changes land in the
        /// caller's values.
        /// </summary>
        public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ref int value) {
            _effect.AffectDealtDamageValue(action, target, critical, ref value);
        }

        public override void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ref int value) {
            _effect.AffectTakenDamageValue(source, action, critical, ref value);
        }

        public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage) {
            _effect.AffectDealtDamage(action, target, ref damage);
        }

        public override void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage) {
            _effect.AffectTakenDamage(source, action, ref damage);
        }
    }
}
