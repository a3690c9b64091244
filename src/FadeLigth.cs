using System.Collections;
using UnityEngine;

/// <summary>
/// A background light sprite of the match scene that dims while a card is played. The color found
/// at start is the original the fades return to.
/// </summary>
public class FadeLigth : MonoBehaviour
{
    private SpriteRenderer mRenderer;
    private Color mOriginal;
    private Coroutine mFade;

    void Awake()
    {
        mRenderer = GetComponent<SpriteRenderer>();
        if (mRenderer != null)
        {
            mOriginal = mRenderer.color;
        }
    }

    /// <summary>
    /// Fades to the original color times factor (0.8 gives 80% brightness) over time seconds.
    /// </summary>
    public void FadeMultiplicative(float factor, float time)
    {
        fadeTo(new Color(mOriginal.r * factor, mOriginal.g * factor, mOriginal.b * factor, mOriginal.a), time);
    }

    public void Fade2Original(float time)
    {
        fadeTo(mOriginal, time);
    }

    private void fadeTo(Color target, float time)
    {
        if (mRenderer == null || !gameObject.activeInHierarchy)
        {
            return;
        }
        if (mFade != null)
        {
            StopCoroutine(mFade);
        }
        mFade = StartCoroutine(doFade(target, time));
    }

    private IEnumerator doFade(Color target, float time)
    {
        Color start = mRenderer.color;
        float t = 0f;
        while (time > 0f && t < 1f)
        {
            mRenderer.color = Color.Lerp(start, target, t);
            yield return null;
            t += Time.deltaTime / time;
        }
        mRenderer.color = target;
        mFade = null;
    }
}
