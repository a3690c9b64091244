/*
 * Animates chat layout spacing and keeps the chat scrolled to the bottom. Both methods are
 * coroutines. scrollDown first runs setSpacingManually to the end, then drives the scroll position
 * to 0. vert comes from this object at Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FeedbackWIndowHelper : MonoBehaviour
{ 
    public ScrollRect chatScrollRect;
    VerticalLayoutGroupReverse vert;
    bool set;

	void Start () {
        vert = GetComponent<VerticalLayoutGroupReverse>();
	}

    public IEnumerator setSpacingManually()
    {
        float elasticity = chatScrollRect.elasticity;
        // Elasticity is turned off so repeated pinning to 0 does not bounce; the saved value is
        // put back at the end.
        chatScrollRect.elasticity = 0f;
        print("setting spacing manually");
        float start = 50;
        float t = 0;
        float time = 0.4f;

        // t grows by deltaTime / 0.4 up to 1, so the spacing eases to 20 over 0.4 s.
        while (t < 1f)
        {
            t += Time.deltaTime / time;
            vert.spacing = Mathf.Lerp(start, 20, t);
            chatScrollRect.verticalNormalizedPosition = 0;
            yield return null;
        }
        chatScrollRect.verticalNormalizedPosition = 0;
        chatScrollRect.elasticity = elasticity;
    }

    public IEnumerator scrollDown()
    {
        yield return setSpacingManually();
        while (chatScrollRect.verticalNormalizedPosition > 0)
        {
            chatScrollRect.verticalNormalizedPosition--;
            yield return new WaitForSeconds(0.01f);
        }
        chatScrollRect.verticalNormalizedPosition = 0;
    }
}
