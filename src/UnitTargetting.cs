using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows which hexes an attacking unit hits: one marker from the markerPrefab on each target for
/// showTime seconds. Markers are kept and reused between attacks.
/// </summary>
public class UnitTargetting : MonoBehaviour
{
    public GameObject markerPrefab;
    public float showTime = 1.5f;

    private List<GameObject> mMarkers = new List<GameObject>();
    private Coroutine mHide;

    public void updateUnitTargetting(Transform attacker, List<Vector3> targets)
    {
        if (markerPrefab == null || targets == null)
        {
            return;
        }

        for (int i = 0; i < targets.Count; i++)
        {
            if (i == mMarkers.Count)
            {
                mMarkers.Add(Instantiate(markerPrefab, transform));
            }
            mMarkers[i].transform.position = targets[i];
            mMarkers[i].SetActive(true);
        }
        hideMarkers(targets.Count);

        if (mHide != null)
        {
            StopCoroutine(mHide);
        }
        mHide = StartCoroutine(hideLater());
    }

    private void hideMarkers(int from)
    {
        for (int i = from; i < mMarkers.Count; i++)
        {
            mMarkers[i].SetActive(false);
        }
    }

    private IEnumerator hideLater()
    {
        yield return new WaitForSeconds(showTime);
        hideMarkers(0);
        mHide = null;
    }
}
