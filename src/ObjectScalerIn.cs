/*
 * Scales its object evenly toward a given size over roughly one second, through a coroutine that
 * the caller starts.
 */
using UnityEngine;
using System.Collections;

public class ObjectScalerIn : MonoBehaviour {
    public float targetScale = 2.0f;

    // Use this for initialization
    void Start () {

    }

    public IEnumerator ScaleIn(float targetScale) {

        float tCur = 0;

        while(tCur < 1)
        {
            tCur += Time.deltaTime ;

            // Each frame lerps from the current scale, so the growth eases out. The final
            // assignment then sets the exact target.
            float currentScale = Mathf.Lerp(transform.localScale.x, targetScale, tCur);

            transform.localScale = new Vector3(currentScale, currentScale, currentScale);
            yield return null;
        }

        transform.localScale = new Vector3(targetScale, targetScale, targetScale);
    }
}
