/*
 * Plays a short effect chosen by GlitterMode. Start hides the child particle system and both
 * sunburst objects. doGlitteryStuff shows a subset of them, and a coroutine hides everything again
 * 2.5 seconds later. Rare and Epic also turn on particles after a 0.5 second delay, emitting 50 or
 * 100 per second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GlitterRingHelper : MonoBehaviour
{

    public GameObject sunBurst1;
    public GameObject sunBurst2;
    public ParticleSystem system;
    // Start is called before the first frame update
    void Start()
    {
        // Takes the first ParticleSystem on this object or its children, replacing any inspector
        // value.
        system = GetComponentInChildren<ParticleSystem>();
        system.gameObject.SetActive(false);
        sunBurst1.SetActive(false);
        sunBurst2.SetActive(false);
    }

    public void doGlitteryStuff(GlitterMode mode) {
        switch (mode) {
            case GlitterMode.Common:
                break;
            case GlitterMode.Exotic:
                sunBurst2.SetActive(true);
                break;
            case GlitterMode.Rare:
                sunBurst2.SetActive(true);
                StartCoroutine(controlParticleSystem(mode));
                break;
            case GlitterMode.Epic:
                sunBurst2.SetActive(true);
                sunBurst1.SetActive(true);
                StartCoroutine(controlParticleSystem(mode));
                break;
        }
        // Started for every mode, Common included, so each call schedules its own hide, and
        // overlapping calls each hide everything when their own timer ends.
        StartCoroutine(disableGlitteryStuff());
    }



    private IEnumerator controlParticleSystem(GlitterMode mode) {
        // The particles appear half a second after the sunbursts, and the object is activated
        // before the emission rate is set.
        yield return new WaitForSeconds(0.5f);
        system.gameObject.SetActive(true);
        ParticleSystem.EmissionModule emission = system.emission;
        switch (mode)
        {
            case GlitterMode.Rare:
                emission.rateOverTime = 50;
                break;
            case GlitterMode.Epic:
                emission.rateOverTime = 100;
                break;
            default:
                break;
        }
        yield return null;
    }

    private IEnumerator disableGlitteryStuff() { 
        yield return new WaitForSeconds(2.5f);
        system.gameObject.SetActive(false);
        sunBurst1.SetActive(false);
        sunBurst2.SetActive(false);
        yield return null;
    }
}
