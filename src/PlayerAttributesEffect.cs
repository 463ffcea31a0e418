/*
 * Mechanic effect that folds the current save's player attributes into a stack: Endurance adds to
 * physical defense, Knowledge to magical defense, and each Attack point adds 0.01 to damage
 * factor. The player is read from Save.Current on every Affect call.
 */
using Braveland.GameData;
using Braveland.Battle;

public class PlayerAttributesEffect : CreatureStackEffect {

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

    public override void Affect(CreatureAttributes attributes) {
        Player player = Save.Current.Player;
        attributes.physicalDefense += player.GetAttributeValue(PlayerAttribute.Endurance);
        attributes.magicalDefense += player.GetAttributeValue(PlayerAttribute.Knowledge);
        // Attack 15 adds 0.15 to the damage factor.
        attributes.damageFactor += player.GetAttributeValue(PlayerAttribute.Attack) * .01f;
    }
}
