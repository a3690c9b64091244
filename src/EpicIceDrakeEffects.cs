/*
 * Spawns this unit's attack particle effect after an Inspector-set delay, at a configurable offset
 * under attackPoint, and removes it after two seconds; the other effects fall through to
 * UnitEffectHandler.
 */
using System.Collections;
using UnityEngine;
using Xft;

public class EpicIceDrakeEffects : UnitEffectHandler {

    /// <summary>
    /// Seconds between the attack call and the effect appearing; zero unless set in the Inspector.
    /// </summary>
    [SerializeField] private float attackStartDelay;

    [SerializeField] private Vector3 attackPositionOffset = new Vector3(-.4f, -.2f, .2f);

    public override void executeAttackEffect(bool special) {
        base.executeAttackEffect(special);
        StartCoroutine(createAttackEffect());
    }

    public override void executeDefendEffect() {
        base.executeDefendEffect();
    }

    public override void executeDestructionEffect(UnitEffectHandler toBeDestroyed) {
        base.executeDestructionEffect(toBeDestroyed);
    }

    IEnumerator createAttackEffect() {
        yield return new WaitForSeconds(attackStartDelay);
        GameObject attackClone = Instantiate(attackPrefab, attackPoint.transform);
        // The offset is local to attackPoint, so the default (-0.4, -0.2, 0.2) moves and turns
        // with the attacking unit.
        attackClone.transform.localPosition = attackPositionOffset;
        attackClone.transform.localScale = Vector3.one;
        yield return new WaitForSeconds(2.0f);
        Destroy(attackClone);
    }
}
