/*
 * Narrows the base condition to stacks whose creature is a shooter.
 */
using RalteNex;
using Braveland.Battle;

public class IsShooterConditionalEffectBuilder : ConditionalEffectBuilder {
    public override bool CanAffect(CreatureStack stack) {
        return base.CanAffect(stack) && stack.creature.isShooter;
    }
}
