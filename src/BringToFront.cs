/*
 * Brings its object to the front of its siblings whenever it is enabled, then sets the alpha of
 * its Image to `opacity`, either at once or by a coroutine fade lasting `animateTime` seconds.
 * FadeIn moves to the current `opacity`, and FadeOut sets `opacity` to zero first. Whichever path
 * sets the alpha, reaching an opacity of zero or below deactivates the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BringToFront : MonoBehaviour
{
    public bool animate;

    private Image img;
    private Coroutine mFadeCoroutine;

    public float animateTime = 0.3f;

    public float opacity = 0.5f;

    void Awake()
    {
        img = GetComponent<Image>();
    }

    void OnEnable()
    {
        transform.SetAsLastSibling();
        SetOpacity();
    }

    public void FadeIn()
    {
        SetOpacity();
    }

    public void FadeOut()
    {
        opacity = 0f;
        SetOpacity();
    }

    private void SetOpacity()
    {
        if (animate)
        {
            // A new fade stops the running one first, so two coroutines never write the alpha at
            // the same time.
            if (mFadeCoroutine != null)
            {
                StopCoroutine(mFadeCoroutine);
                mFadeCoroutine = null;
            }

            // Unity cannot start a coroutine on an inactive object, so on an inactive object the
            // animated path changes nothing.
            if (gameObject.activeInHierarchy)
            {
                mFadeCoroutine = StartCoroutine(Fade());
            }
        }
        else
        {
            // Without animation, the alpha is set at once; as after a fade, the backdrop turns
            // itself off only at no opacity.
            Color c = img.color;
            c.a = opacity;
            img.color = c;
            if (opacity <= 0)
            {
                gameObject.SetActive(false);
            }
        }
    }

    IEnumerator Fade()
    {
        Color c = img.color;
        float startOpacity = c.a;
        float tCur = 0f;
        // An `animateTime` of zero skips the loop and so avoids dividing by zero; the alpha stays
        // where it was and only the deactivation check runs.
        if (animateTime != 0)
        {
            while (tCur < 1.0f)
            {
                // Example: with `animateTime` 0.3 and a 0.03 s frame, `tCur` grows by 0.1 per
                // frame, giving about ten frames; `Mathf.Lerp` clamps `tCur` at 1, so the last
                // frame lands exactly on `opacity`.
                tCur += Time.deltaTime / animateTime;
                c.a = Mathf.Lerp(startOpacity, opacity, tCur);
                img.color = c;
                yield return null;
            }
        }

        if (opacity <= 0)
        {
            gameObject.SetActive(false);
        }
    }
}
