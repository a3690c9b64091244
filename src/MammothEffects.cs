/*
 * Hooks one unit type into the effect system with no effects of its own: every override just calls
 * UnitEffectHandler, so it behaves exactly like the base class.
 */
using UnityEngine;

public class MammothEffects : UnitEffectHandler {
    public override void executeAttackEffect(bool special) {
        base.executeAttackEffect(special);
    }

    public override void executeDefendEffect() {
        base.executeDefendEffect();
    }

    public override void executeDestructionEffect(UnitEffectHandler toBeDestroyed) {
        base.executeDestructionEffect(toBeDestroyed);
    }

    public override void executeDeathEffect() {
        base.executeDeathEffect();
    }
}
