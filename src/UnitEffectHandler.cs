/*
 * Plays a unit's animator triggers and spawns short-lived hit and destruction effects on a target
 * unit. Start caches the Animator, finds the parent Tile, loads the destruction prefab by the
 * tile's unitType and the shield prefab from Resources, then staggers the animator's start.
 * Subclasses override the virtual execute methods, and this class supplies the defaults. The
 * destroy coroutines trigger the target's hit animation, wait, place an effect near the target,
 * call its hitHelper, play a sound and remove the effect after a delay; they need tile to be set,
 * either in Start or through setParentTileManually.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnitEffectHandler : MonoBehaviour {

   
    public GameObject spawnEffectPrefab;
    public GameObject constantParticleEffect;
    public GameObject genericDefendPrefab;
    public GameObject genericDestructionPrefab;
    public GameObject attackPrefab;
    public GameObject defendPrefab;
    public GameObject attackPoint;
    public GameObject defendPoint;

    public Tile tile;

    public Animator animator;


    /// <summary>
    /// Hashed once and shared by all instances, so SetTrigger avoids string lookups.
    /// </summary>
    public static readonly int triggerAttack = Animator.StringToHash("triggerAttack");
    public static readonly int triggerSpecialAttack = Animator.StringToHash("triggerSpecialAttack");
    public static readonly int triggerHit = Animator.StringToHash("triggerHit");
    public static readonly int triggerBrag = Animator.StringToHash("triggerBrag");
    public static readonly int triggerDefend = Animator.StringToHash("triggerDefend");

    /// <summary>
    /// Filled only by getAnimationTimes; each stays zero until it is called, or if no clip has the
    /// matching name.
    /// </summary>
    private float defAnimationTime;
    private float specialAttackAnimationTime;
    private float attAnimationTime;

    void Start ()
    {   
        animator = GetComponent<Animator>();

        // Without a Tile on this object or a parent, tile and genericDestructionPrefab keep their
        // inspector values.
        if (GetComponentInParent<Tile>())
        {
            tile = GetComponentInParent<Tile>();
            // The path comes from the unit type, so unitType "ranged" loads TileFX/ranged.
            genericDestructionPrefab = Resources.Load<GameObject>("TileFX/" + tile.unitType);
        }

        genericDefendPrefab = Resources.Load<GameObject>("TileFX/PrefabShield");
        // Called after the animator is cached, because the coroutine it starts sets
        // animator.speed.
        genericInitialization();

        if (constantParticleEffect != null)
        {
            // The constant effect starts hidden until enableConstantEffect(true) is called.
            constantParticleEffect.SetActive(false);
        }
	}

    public virtual void genericInitialization()
    {
      // Each unit waits a random 0 to 0.5 seconds.
      StartCoroutine(randomAnimatorStarDelay(Random.Range(0f, 0.5f)));  
    }
    private IEnumerator randomAnimatorStarDelay(float delay)
    {
        //to avoid two animations being syncronized

        animator.speed = 0;
        yield return new WaitForSeconds(delay);
        animator.speed = 1;

    }

    public virtual void getAnimationTimes()
    {
        RuntimeAnimatorController ac = animator.runtimeAnimatorController;

        // Clip names are matched exactly and case-sensitively.
        for (int i = 0; i < ac.animationClips.Length; i++)
        {
            if (ac.animationClips[i].name == "attack")
            {
                attAnimationTime = ac.animationClips[i].length;
                Debug.Log("attTime: " + attAnimationTime);
            }
            if (ac.animationClips[i].name == "hit")
            {
                defAnimationTime = ac.animationClips[i].length;
                Debug.Log("hitTime: " + defAnimationTime);
            }
            if (ac.animationClips[i].name == "specialAttack")
            {
                specialAttackAnimationTime = ac.animationClips[i].length;
                Debug.Log("specialTime: " + specialAttackAnimationTime);
            }
        }
    }

    public virtual void executeSpawnEffect()
    {
     
    }

    public virtual void enableConstantEffect(bool value)
    {
        
        if (constantParticleEffect != null)
        {
            constantParticleEffect.SetActive(value);
        }
    }

    public virtual void executeSpecialAttackEffect(bool special)
    {
        // The bool, not the method called, chooses between the special and normal attack triggers.
        triggerAttackAnimation(special);
    }

    public virtual void executeAttackEffect(bool special)
    {
        triggerAttackAnimation(special);
    }

    public virtual void executeBragEffect()
    {
        animator.SetTrigger(triggerBrag);
    }

    public virtual void executeDefendEffect()
    {
        StartCoroutine(genericDefence());
    }

    public virtual void executeDeathEffect()
    {

    }

    public virtual void executeDestructionEffect(UnitEffectHandler toTile)
    {
        // The coroutine runs on this attacker's handler but acts on toTile.
        StartCoroutine(genericDestroy(toTile));
    }

    public virtual void toggleWeaponeEffects(bool enabled)
    {
        Debug.Log("This unit has no weaponeffects");
    }
    
    public IEnumerator genericDestroy(UnitEffectHandler toTile)
    {

        toTile.GetComponent<Animator>().SetTrigger(triggerHit);
        // The 0.75 second wait lets the target's hit animation start before the effect appears.
        yield return new WaitForSeconds(0.75f);

        // By default the effect sits 2 units from the target toward the camera; infantry, cavalry
        // and ranged replace this with the target's own position.
        Vector3 targetPosition = getTargetPosition(toTile.transform);

        float delay = 0;
        float endDelay = 1.35f;

        GameObject attack = Instantiate(genericDestructionPrefab);

        // Defaults for any other unit type: scale 0.2, angle (30,180,0) and no hit delay.
        Vector3 scale = new Vector3(0.2f, 0.2f, 0.2f);
        Vector3 angle = new Vector3(30, 180, 0);

        if (tile.unitType == "infantry")
        {
            angle = new Vector3(90, 180, 0);
            targetPosition = toTile.transform.position;
            delay = 0.1f;
        }
        else if (tile.unitType == "cavalry")
        {
            angle = new Vector3(90f, 180, 0);
            targetPosition = toTile.transform.position;
            delay = 0.1f;
        }
        else if (tile.unitType == "ranged")
        {
            // Ranged effects are mirrored on X when the attacker is left of the target; for
            // example, an attacker at x=1 against a target at x=3 gets scale (-0.15,0.15,0.15).
            if (tile.transform.position.x < toTile.transform.position.x)
            {
                scale = new Vector3(-0.15f, 0.15f, 0.15f);
            }
            else
            {
                scale = new Vector3(0.15f, 0.15f, 0.15f);
            }

            angle = new Vector3(30, 180, 0);
            targetPosition = toTile.transform.position;
            delay = 0.4f;
        }

        // The target must have a hitHelper on itself or a child; the delay is staggered by unit
        // type.
        toTile.GetComponentInChildren<hitHelper>().hit(delay);

        // Rotation and scale are local to the attacker's tile, but the position is set in world
        // space last, so the parent does not shift it.
        attack.transform.SetParent(tile.transform);
        attack.transform.localEulerAngles = angle;
        attack.transform.localScale = scale;
        attack.transform.position = targetPosition;

        // GetComponentInChildren checks tile itself before its children, so this finds a Tile on
        // the attacker's tile object.
        AudioManager.Instance.PlaySoundFromSource(tile.GetComponentInChildren<Tile>().audioSource, SfxSingle.card_attack, 1f, 0f);

        // The effect stays for 1.35 seconds after it is placed.
        yield return new WaitForSeconds(endDelay);        
        Destroy(attack);
    }

    public IEnumerator genericDefence()
    {
        print("-----------------------------------------------------------------------------------------------------------------------------------------------------------");
        print("Defend animation");
        triggerDefendAnimation();

        yield return null;
    }

    /// <summary>
    /// Same sequence as genericDestroy, but every timing and transform comes from the caller, and
    /// the effect is parented to the target rather than the attacker.
    /// </summary>
    public IEnumerator genericDestroyWithCustomSettings(UnitEffectHandler toTile, GameObject toInstantiate, float startDelay, float hitDelay, float endDelay, bool toUnit, Vector3 offset, Vector3 rotation, Vector3 scale)
    {
        toTile.GetComponent<Animator>().SetTrigger(triggerHit);
        yield return new WaitForSeconds(startDelay);

        Vector3 targetPosition = getTargetPosition(toTile.transform);

        GameObject attack = Instantiate(toInstantiate);
        toTile.GetComponentInChildren<hitHelper>().hit(hitDelay);

        attack.transform.SetParent(toTile.transform);

        attack.transform.localEulerAngles = rotation;

        // With toUnit the effect sits at the target's origin plus a local offset; otherwise it
        // goes to the camera-facing point and offset is ignored.
        if (toUnit)
        {
            attack.transform.localPosition = new Vector3(0, 0, 0);
            attack.transform.localPosition += offset;
        }
        else
        {
            attack.transform.position = targetPosition;
        }

        // Set after parenting, so the scale is relative to the target.
        attack.transform.localScale = scale;

        AudioManager.Instance.PlaySoundFromSource(tile.GetComponentInChildren<Tile>().audioSource, SfxSingle.card_attack, 1f, 0f);

        yield return new WaitForSeconds(endDelay);
        Destroy(attack);
        yield return null;
    }

   


    public Vector3 getTargetPosition(Transform toTile)
    {
        // Example: a target at (0,0,0) with the camera at (0,0,-10) gives direction (0,0,-1) after
        // normalising and an impact point of (0,0,-2).
        Vector3 direction = Camera.main.transform.position - toTile.position;
        Vector3 impactPoint = toTile.position + (direction.normalized * 2);
        Debug.DrawLine(impactPoint, Camera.main.transform.position, Color.cyan, 5);
        return impactPoint;
    }

    public void setParentTileManually(Tile manualTile)
    {
        tile = manualTile;
         
        // Loads the destruction prefab the same way Start does, for handlers with no Tile above
        // them.
        genericDestructionPrefab = Resources.Load<GameObject>("TileFX/"+ tile.unitType);
    }

    public void triggerAttackAnimation(bool special)
    {
        // Fetches the Animator lazily in case this runs before Start.
        if (!animator)
        {
            animator = GetComponent<Animator>();
        }

        if (special)
        {
            animator.SetTrigger(triggerSpecialAttack);

        }
        else
        {
            animator.SetTrigger(triggerAttack);
        }
    }
    public void triggerDefendAnimation()
    {
        if (!animator)
        {
            animator = GetComponent<Animator>();
        }
        // The default defend reaction; genericDefence calls this and then yields once.
        animator.SetTrigger(triggerDefend);
    }
}
