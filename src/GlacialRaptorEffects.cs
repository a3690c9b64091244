/*
 * Adds a delayed attack particle effect for one unit type. After attackParticleEffectDelay
 * seconds, a clone of attackPrefab is placed at attackPositionOffset under attackPoint and
 * destroyed two seconds later; the other effects fall through to UnitEffectHandler.
 */
using System.Collections;
using UnityEngine;

public class GlacialRaptorEffects : UnitEffectHandler {

    [SerializeField] private float attackParticleEffectDelay;

    /// <summary>
    /// The offset is local to attackPoint and defaults to zero, which puts the effect at the
    /// anchor's origin.
    /// </summary>
    [SerializeField] private Vector3 attackPositionOffset;

    public override void executeAttackEffect(bool special) {
        base.executeAttackEffect(special);
        if (attackPrefab != null && attackPoint != null) {
            StartCoroutine(createAttackEffect());
        }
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

    IEnumerator createAttackEffect() {
        yield return new WaitForSeconds(attackParticleEffectDelay);
        GameObject attackClone = Instantiate(attackPrefab, attackPoint.transform);
        attackClone.transform.localPosition = attackPositionOffset;
        attackClone.transform.localScale = Vector3.one;
        yield return new WaitForSeconds(2f);
        Destroy(attackClone);
    }
}
