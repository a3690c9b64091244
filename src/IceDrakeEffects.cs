/*
 * Gives one unit type a world-space spawn effect and a delayed attack effect on top of
 * UnitEffectHandler. The attack coroutine clones attackPrefab under attackPoint at a configured
 * offset after attackStartDelay and removes it two seconds later.
 */
using System.Collections;
using UnityEngine;

public class IceDrakeEffects : UnitEffectHandler {

    [SerializeField] private float attackStartDelay;

    [SerializeField] private Vector3 attackPositionOffset;

    /// <summary>
    /// There is no base call, so this replaces the shared spawn behavior; nothing spawns if
    /// spawnEffectPrefab is unset.
    /// </summary>
    public override void executeSpawnEffect() {
        if (spawnEffectPrefab != null) {
            GameObject eff = Instantiate(spawnEffectPrefab, transform.position, transform.rotation);
            eff.transform.Rotate(new Vector3(-90f, 0, 90f));
            // Destroy with a delay removes the unparented clone after two seconds without needing
            // a coroutine.
            Destroy(eff, 2.0f);
        }
    }

    public override void executeAttackEffect(bool special) {
        base.executeAttackEffect(special);
        if (attackPoint != null && attackPrefab != null) {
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
        yield return new WaitForSeconds(attackStartDelay);
        GameObject attackClone = Instantiate(attackPrefab, attackPoint.transform);
        attackClone.transform.localPosition = attackPositionOffset;
        attackClone.transform.localScale = Vector3.one;
        yield return new WaitForSeconds(2.0f);
        Destroy(attackClone);
    }
}
