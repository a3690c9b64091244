/*
 * Plays two delayed, self-removing particle effects for one unit type on top of UnitEffectHandler:
 * attack effects under attackPoint and death effects under defendPoint. Each coroutine waits,
 * clones the prefab at the anchor's origin and destroys it two seconds later.
 */
using System.Collections;
using UnityEngine;

public class ElectricDinoEffects : UnitEffectHandler {
    public override void executeAttackEffect(bool special) {
        base.executeAttackEffect(special);
        // Both references are checked before the coroutine starts because it uses them after its
        // delay; if either is missing, only a log line is written.
        if (attackPoint != null && attackPrefab != null) {
            StartCoroutine(createAttackEffect());
        } else {
            Debug.Log("Attackpoint or/and attackPrefab missing!");
        }
    }

    public override void executeDefendEffect() {
        base.executeDefendEffect();
    }

    public override void executeDeathEffect() {
        base.executeDeathEffect();
        if (defendPoint != null && defendPrefab != null) {
            StartCoroutine(createDeathEffect());
        } else {
            Debug.Log("Defendpoint or/and defendPrefab missing!");
        }
    }

    public override void executeDestructionEffect(UnitEffectHandler toBeDestroyed) {
        base.executeDestructionEffect(toBeDestroyed);
    }

    IEnumerator createAttackEffect() {
        // Total lifetime: a 1.25 s wait plus 2 s on screen, so the clone is gone 3.25 s after the
        // call.
        yield return new WaitForSeconds(1.25f);
        GameObject attackClone = Instantiate(attackPrefab, attackPoint.transform);
        attackClone.transform.localPosition = Vector3.zero;
        yield return new WaitForSeconds(2f);
        Destroy(attackClone);
    }

    IEnumerator createDeathEffect() {
        yield return new WaitForSeconds(0.75f);
        GameObject defendClone = Instantiate(defendPrefab, defendPoint.transform);
        defendClone.transform.localPosition = new Vector3(0f, 0f, 0f);
        yield return new WaitForSeconds(2f);
        Destroy(defendClone);
    }
}
