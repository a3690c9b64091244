/*
 * Gives one unit type its own spawn, attack and death particle effects on top of
 * UnitEffectHandler. The spawn effect is placed in world space at the unit and destroyed after two
 * seconds. Attack and death effects are coroutines that wait, parent a prefab clone under
 * attackPoint or defendPoint, and destroy it two seconds later; each starts only when both its
 * prefab and its anchor are set.
 */
using System.Collections;
using UnityEngine;

public class FiredragonEffects : UnitEffectHandler {

    [SerializeField] private float attackParticleEffectDelay;

    [SerializeField] private Vector3 attackPositionOffset = new Vector3(-4f, 0f, 0f);

    /// <summary>
    /// There is no base call, so this replaces the shared spawn behavior; the clone has no parent,
    /// so it stays where the unit spawned.
    /// </summary>
    public override void executeSpawnEffect() {
        if (spawnEffectPrefab != null) {
            GameObject eff = Instantiate(spawnEffectPrefab, transform.position, transform.rotation);
            // This turn is applied on top of the unit's rotation, which the clone copied when it
            // was created.
            eff.transform.Rotate(new Vector3(-90f, 0, 90f));
            Destroy(eff, 2f);
        }
    }

    public override void executeAttackEffect(bool special) {
        base.executeAttackEffect(special);
        if (attackPrefab != null && attackPoint != null) {
            StartCoroutine(createAttackEffect());
        }
    }

    public override void executeDefendEffect() {
        base.executeDefendEffect();
    }

    public override void executeDeathEffect() {
        base.executeDeathEffect();
        print("Tried to start defend effect creation");
        if (defendPrefab != null && defendPoint != null) {
            StartCoroutine(createDeathEffect());
        }
    }

    public override void executeDestructionEffect(UnitEffectHandler toBeDestroyed) {
        base.executeDestructionEffect(toBeDestroyed);
    }

    IEnumerator createAttackEffect() {
        yield return new WaitForSeconds(attackParticleEffectDelay);
        GameObject attackClone = Instantiate(attackPrefab, attackPoint.transform);
        attackClone.transform.localPosition = attackPositionOffset;
        attackClone.transform.localScale = Vector3.one;
        yield return new WaitForSeconds(2f);
        Destroy(attackClone);
    }

    IEnumerator createDeathEffect() {
        yield return new WaitForSeconds(0.75f);
        GameObject defendClone = Instantiate(defendPrefab, defendPoint.transform);
        defendClone.transform.localPosition = new Vector3(0f, 0f, 0f);
        defendClone.transform.localScale = Vector3.one;
        yield return new WaitForSeconds(2f);
        Destroy(defendClone);
    }
}
