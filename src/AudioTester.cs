/*
 * Inspector test hooks that play the chosen effect through the shared AudioManager, either once or
 * repeats times 0.1 seconds apart in a coroutine.
 */
using UnityEngine;
using System.Collections;

public class AudioTester : MonoBehaviour
{
    public SfxSingle clip;
    public int repeats = 1;

	public void testAudioClip()
    {
        AudioManager.Instance.PlaySound(clip);

    }

    public void testAudioClipViaCR()
    {
        StartCoroutine(testAudioClipCR());
    }

    IEnumerator testAudioClipCR()
    {
        for (int i = 0; i < repeats; i++)
        {
            AudioManager.Instance.PlaySound(clip);
            yield return new WaitForSeconds(0.1f);
        }
    }
}
