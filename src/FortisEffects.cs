/*
 * Drives one unit type's melee visuals. An attack plays the attack animation and, after 1.8 s,
 * flashes a slash sprite for 0.2 s, tinted by which player owns the unit. Hitting another unit
 * triggers that unit's hit animation, then briefly spawns and grows a splash on it while the
 * attack sound plays. genericInitialization must run before any attack, because the slash is
 * parented to slashPosition.
 */
using System.Collections;
using UnityEngine;

public class FortisEffects : UnitEffectHandler {

    public GameObject slash;
    public GameObject splash;

    public Transform slashPosition;

    private float _startDelay = 1.8f;
    private float _dieDelay = .2f;

    private Color _opponent = new Color(255f / 255f, 36f / 255f, 62f / 255f, 255f / 255f);
    private Color _player = new Color(36f / 255f, 255f / 255f, 255f / 255f, 255f / 255f);

    public override void genericInitialization() {
        // Relies on sibling order: the anchor is the parent's third child.
        slashPosition = transform.parent.GetChild(2).transform;
    }

    public override void executeAttackEffect(bool special) { 
        // Skips base.executeAttackEffect; it triggers the animation itself, then starts the slash
        // coroutine.
        triggerAttackAnimation(special);
        StartCoroutine(attackEffect());
    }

    public override void executeDeathEffect() {
        base.executeDeathEffect();
    }

    public override void executeDefendEffect() {
        base.executeDefendEffect();
    }

    public override void executeDestructionEffect(UnitEffectHandler toBeDestroyed) {
        StartCoroutine(destructionEffect(toBeDestroyed));
    }

    IEnumerator destructionEffect(UnitEffectHandler toTile) {

        // The hit animation starts at once; the splash follows 0.75 s later.
        toTile.GetComponent<Animator>().SetTrigger(UnitEffectHandler.triggerHit);

        yield return new WaitForSeconds(.75f);

        Vector3 targetPosition = getTargetPosition(toTile.transform);

        GameObject attack = Instantiate(splash);
        
        toTile.GetComponentInChildren<hitHelper>().hit(0.1f);

        attack.transform.SetParent(toTile.transform);

        attack.transform.localEulerAngles = new Vector3(270f, 0f, 0f);
        attack.transform.localPosition = new Vector3(0f, 2f, 0f);

        iTween.ScaleTo(attack.gameObject, new Vector3(10f, 10f, 10f), .2f);

        // The sound comes from this unit's own tile, not from the target's.
        AudioManager.Instance.PlaySoundFromSource(tile.GetComponentInChildren<Tile>().audioSource, SfxSingle.card_attack, 1f, 0f);

        yield return new WaitForSeconds(.1f);

        Destroy(attack);

        yield return null;
    }

    IEnumerator attackEffect() {
        yield return new WaitForSeconds(_startDelay);

        GameObject slashClone = Instantiate(slash);
        // The slash is cyan for the local player's units and red for the opponent's.
        if (tile.ownerId == Engine.Instance.matchController.myPlayerNumber) {
            slashClone.GetComponent<SpriteRenderer>().color = _player;
        } else {
            slashClone.GetComponent<SpriteRenderer>().color = _opponent;
        }
        slashClone.transform.SetParent(slashPosition);
        slashClone.transform.localPosition = new Vector3(0f, 0f, 0f);
        slashClone.transform.localScale = new Vector3(2f, 2f, 2f);
        slashClone.transform.localEulerAngles = new Vector3(90f, 30f, 0f);

        yield return new WaitForSeconds(_dieDelay);
        Destroy(slashClone);
    }

    public override void toggleWeaponeEffects(bool enabled) {
        Debug.Log("-------------------------toggleWeaponeEffects---------------------------");

        // Inactive child objects are skipped by GetComponentsInChildren's default, so trails on
        // them are not toggled.
        Xft.XWeaponTrail[] trails = transform.GetComponentsInChildren<Xft.XWeaponTrail>();
        for (int i = 0; i < trails.Length; i++) {
            Debug.Log(trails[i].name);
            trails[i].enabled = enabled;
        }
    }
}
