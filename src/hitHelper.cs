/*
 * Flashes a hit on this object's renderer: after the given delay it sets the shader float _hitOn
 * to 1, then back to 0 after 0.1 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class hitHelper : MonoBehaviour
{
    Renderer _rend;
    int _hitOn;

    void Start()
    {
        _rend = GetComponent<Renderer>();
        _hitOn = Shader.PropertyToID("_hitOn");
    }

    public void hit(float delay)
    {
        StartCoroutine(hitAnim(delay));
    }

    IEnumerator hitAnim(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Reading material gives this renderer its own material instance, so other objects sharing
        // the material do not flash.
        _rend.material.SetFloat(_hitOn, 1);
        yield return new WaitForSeconds(.1f);
        _rend.material.SetFloat(_hitOn, 0);
        yield return null;
    }
}
