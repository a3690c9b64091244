/*
 * Fades this renderer's material alpha in from 0 to 1, holds it, then fades it back out. Unless
 * manual is set, Start runs showModel. That waits waitToStart, eases alpha up with SmoothStep
 * measured against duration, waits waitTime, then starts hideModel to ease it down the same way.
 * With manual set, a caller must start the coroutine itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class shaderHandler : MonoBehaviour
{

    public float waitToStart = 0;
    public bool manual = false;
    public float waitTime = 2;
    public float duration = 3.0F;
    public float updateRate = .05f;
    public float alphaRate = .05f;

    // Use this for initialization
    void Start()
    {
        if (!manual)
        {
            StartCoroutine(showModel());
        }
    }

    public IEnumerator showModel()
    {
        Renderer rend = GetComponent<Renderer>();
        rend.material.color = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, 0);
        yield return new WaitForSeconds(waitToStart);
        float startTime = Time.time;
        float startAlpha = 0;
        float endAlpha = 1;
        // SmoothStep clamps its factor and returns exactly endAlpha once it reaches 1, so the loop
        // ends no later than the first frame after duration seconds.
        while (startAlpha != 1)
        {
            rend.material.color = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, startAlpha);
            // Feeding the current alpha back in as the start makes the curve steeper than a single
            // SmoothStep: with duration 3, the frame at 1.5 seconds already moves alpha half of
            // the remaining way.
            float transitionTime = (Time.time - startTime) / duration;
            startAlpha = Mathf.SmoothStep(startAlpha, endAlpha, transitionTime);
            yield return null;
        }
        rend.material.color = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, 1);
        yield return new WaitForSeconds(waitTime);
        StartCoroutine(hideModel());
    }

    public IEnumerator hideModel()
    {
        float startTime = Time.time;
        Renderer rend = GetComponent<Renderer>();
        float startAlpha = 1;
        float endAlpha = 0;
        // Stops on exact 0, reached at the latest once duration seconds have passed, as in
        // showModel.
        while (startAlpha != 0)
        {
            rend.material.color = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, startAlpha);
            float transitionTime = (Time.time - startTime) / duration;
            startAlpha = Mathf.SmoothStep(startAlpha, endAlpha, transitionTime);
            yield return null;
        }
        rend.material.color = new Color(rend.material.color.r,rend.material.color.g,rend.material.color.b, 0);
        yield return new WaitForSeconds(waitTime);
    }
}
