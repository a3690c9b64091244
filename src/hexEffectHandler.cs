/*
 * Fades a hex's labels and sprites as the pointer is dragged upward, and switches player, opponent
 * and highlight particle effects on and off. startTrackingAlphas records the start pointer. From
 * then on, Update maps the height above it to an alpha falling from 1 to a floor of 0.65, and puts
 * back 1 at or below the start, until resetAlpha stops tracking. _lastDistance and _lastAlpha hold
 * the last applied values, so setAlpha only walks the child hierarchy when something changed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class hexEffectHandler : MonoBehaviour
{

    public GameObject allEffects;
    public GameObject opponentGameObject;
    public ParticleSystem playerEffects;
    public ParticleSystem highLight;
    public ParticleSystem opponentEffects;

    bool _tracking = false;
    Vector2 _startPosition = Vector2.zero;
    /// <summary>
    /// Last computed fade value, used to skip frames where the pointer height is unchanged.
    /// </summary>
    float _lastDistance;
    float _lastAlpha;

    void Update()
    {
        if (_tracking)
        {
            Vector2 mousePos = (Vector2)Input.mousePosition;
            float dist = mousePos.y - _startPosition.y;
            if (mousePos.y > _startPosition.y)
            {
                // Each pixel above the start lowers alpha by 0.01: 20 pixels gives 0.8, and
                // anything past 35 pixels, including past 100 where the value goes negative, falls
                // under the floor.
                dist = 1 - (dist / 100);
                if (dist != _lastDistance)
                {
                    if (dist < .65f)
                    {
                        // The floor is applied once and then skipped until another alpha has been
                        // set.
                        if (_lastAlpha != .65f)
                        {
                            setAlpha(.65f);
                            _lastAlpha = .65f;
                        }
                    }
                    else
                    {
                        setAlpha(dist);
                        _lastAlpha = dist;
                    }
                    _lastDistance = dist;
                }
            }
            else
            {
                if (_lastAlpha != 1)
                {
                    setAlpha(1);
                    _lastAlpha = 1;
                    // No distance above the start is 1, so the next one fades again.
                    _lastDistance = 1;
                }
            }
        }
    }

    public void resetAlpha()
    {
        setAlpha(1);
        _lastAlpha = 1;
        _lastDistance = 0;
        _tracking = false;
    }

    void setAlpha(float newAlpha)
    {
        // Expects child 0 to hold a label group at index 0, whose entries each carry a TextMeshPro
        // on their first child, the hex sprite at index 1 and the wedge sprite at index 2.
        foreach (Transform child in transform.GetChild(0).GetChild(0))
        {
            Color color = child.GetChild(0).GetComponent<TMPro.TextMeshPro>().color;
            color.a = newAlpha;
            child.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = color;
        }
        Color hexColor = transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>().color;
        Color wedgeColor = transform.GetChild(0).GetChild(2).GetComponent<SpriteRenderer>().color;
        hexColor.a = newAlpha;
        wedgeColor.a = newAlpha;
        transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>().color = hexColor;
        transform.GetChild(0).GetChild(2).GetComponent<SpriteRenderer>().color = wedgeColor;
    }

    public void startTrackingAlphas()
    {
        _startPosition = (Vector2)Input.mousePosition;
        _tracking = true;
    }

    public void disablePlayerHexEffects()
    {
        playerEffects.gameObject.SetActive(false);
    }

    public void disablePlayerEffectsCompletely()
    {
        playerEffects.gameObject.SetActive(false);
    }

    public void enablePlayerHexEffects()
    {
        playerEffects.gameObject.SetActive(true);
        playerEffects.Play(true);
    }

    /// <summary>
    /// Activates the player effect but stops it and its children, then plays only the GlowyStuff2
    /// child system.
    /// </summary>
    public void enableParticles()
    {
        playerEffects.gameObject.SetActive(true);
        playerEffects.Stop(true);
        Transform glow = playerEffects.transform.Find("GlowyStuff2");
        glow.GetComponent<ParticleSystem>().Play();
    }

    public void showSuggestion(float time)
    {
        StartCoroutine(showSuggestionCR(time));
    }

    public void stopSuggestions()
    {
        highLight.Stop(true);
        highLight.gameObject.SetActive(false);
    }

    IEnumerator showSuggestionCR(float time)
    {

        // Each call ends with its own stopSuggestions, so an earlier, shorter call can hide a
        // highlight that a later call has just shown.
        disableGlowParticles();
        highLight.gameObject.SetActive(true);
        yield return new WaitForSeconds(time);
        stopSuggestions();
        yield return null;
    }

    public void disableOpponentHexEffects()
    {
        // Only stops the opponent particles; the object stays active, and enableOpponentHexEffects
        // only reactivates the object without calling Play.
        opponentEffects.Stop(true);
    }

    public void enableOpponentHexEffects()
    {
        opponentGameObject.SetActive(true);
    }

    public void disableGlowParticles()
    {
        playerEffects.Stop(true);
        playerEffects.gameObject.SetActive(false);
        opponentGameObject.SetActive(false);
        opponentEffects.Stop(true);
    }
}
