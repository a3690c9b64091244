/*
 * Builds one terrain piece: on creation it keeps a single random variant child and turns to a
 * random multiple of 60 degrees around z. Raise and Lower slide the container toward fixed local
 * positions through one coroutine, and can destroy the whole object once it arrives.
 */
using System.Collections;
using UnityEngine;

public class TerrainObject : MonoBehaviour {
    public TerrainType type { get; set; }

    public GameObject container;

    public Vector3 lowerPos;
    public Vector3 raisePos;

    /// <summary>
    /// Multiples of 60 degrees match the six sides of a hex tile.
    /// </summary>
    private float[] rotations = { 0, 60, 120, 180, 240, 300 };

    private void Awake() {
		Transform trans = container.transform;
		// With one child or none there is nothing to choose, so the object keeps its child as is.
		if (trans.childCount>1) {
			//if subchilds found keep only one random child and destroy the others
			int randChildIndex = Random.Range(0, trans.childCount);
			// The loop destroys every child except the chosen one; for example, with three
			// children and randChildIndex 1, children 2 and 0 are destroyed.
			for (int i = trans.childCount - 1; i >= 0; i--) {
				if (i != randChildIndex) {
					Destroy(trans.GetChild(i).gameObject);
				}
			}
		}
    }
    void Start () {
		int randomRotation = Random.Range(0, rotations.Length);
		var rotVector = new Vector3(transform.localEulerAngles.x,transform.localEulerAngles.y,rotations[randomRotation]);
		transform.localEulerAngles = rotVector;
    }

    public void Raise(float time = 1, float delay = 0, bool destroyAfter = false) {
		// Stopping any running move first keeps a Raise and a Lower from moving the container at
		// the same time.
		StopAllCoroutines();
        StartCoroutine(move(raisePos, time, delay, destroyAfter));
    }

    public void Lower(float time = 1, float delay = 0, bool destroyAfter = false) {
		StopAllCoroutines();
		StartCoroutine(move(lowerPos, time, delay, destroyAfter));
    }

    private IEnumerator move(Vector3 targetPos, float time, float delay, bool destroyAfter) {
        // The start position is captured before the delay, so any movement of the container during
        // the wait is overwritten by the lerp.
        Vector3 startPos = container.transform.localPosition;
        float t = 0;

        yield return new WaitForSeconds(delay);

        while (t < 1) {
            // Each frame adds deltaTime/time; with time 0.5 and a 60 fps frame, t grows by about
            // 0.033. A time of 0 gives infinity, which finishes the move in one step.
            t += Time.deltaTime / time;
            container.transform.localPosition = Vector3.Lerp(startPos, targetPos, t);
            yield return null;
        }

        // t usually overshoots 1, so the position is snapped to the exact target.
        container.transform.localPosition = targetPos;

        if (destroyAfter)
            Destroy(gameObject);
    }
}
