/*
 * Plays a short lightning flicker over three objects. Start hides all three. wakeUpZeus shows them
 * and starts shutUpZeus, which toggles them in a fixed pattern for about 1.2 seconds and finishes
 * with every one hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class lightningHandler : MonoBehaviour
{

    /// <summary>
    /// Start and the coroutine index elements 0 to 2 directly, so the array needs at least three
    /// entries.
    /// </summary>
    public GameObject[] lightning = new GameObject[3];

    // Start is called before the first frame update
    void Start()
    {
        lightning[0].SetActive(false);
        lightning[1].SetActive(false);
        lightning[2].SetActive(false);
    }

    public void wakeUpZeus()
    {
        for (int i = 0; i < lightning.Length; i++)
        {
            lightning[i].SetActive(true);
        }
        StartCoroutine(shutUpZeus());
    }

    IEnumerator shutUpZeus()
    {

        // This runs in the same frame wakeUpZeus showed all three, so only element 1 is visible
        // for the first 0.3 seconds.
        lightning[0].SetActive(false);
        lightning[2].SetActive(false);
        yield return new WaitForSeconds(.3f);
        lightning[1].SetActive(false);
        lightning[2].SetActive(true);
        yield return new WaitForSeconds(.2f);
        lightning[0].SetActive(true);
        lightning[1].SetActive(true);
        lightning[2].SetActive(false);
        yield return new WaitForSeconds(.2f);
        lightning[0].SetActive(false);
        lightning[1].SetActive(true);
        yield return new WaitForSeconds(.3f);
        lightning[0].SetActive(true);
        lightning[1].SetActive(true);
        lightning[2].SetActive(false);
        yield return new WaitForSeconds(.2f);
        for(int i = 0; i < lightning.Length; i++)
        {
            lightning[i].SetActive(false);
        }
        yield return null;
    }
}
