using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaveLine : MonoBehaviour {
	public GameObject ObjectPrefab;
	public Vector3 LocalPosStart;
	public Vector3 LocalPosEnd;
	public int sortOrder;
	public Color waveColor=Color.white;

	/// <summary>
	/// This is a struct, so each change must be written back into the list.
	/// </summary>
	private struct WaveObject {
		public GameObject obj;
		public float t;
	};

	private List<WaveObject> objects = new List<WaveObject>();

	public float spawnTime=0.5f;

	public float speed = 1;

	// Use this for initialization
	void Start () {
		StartCoroutine (spawn ());
		StartCoroutine (move ());
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Spawns one object every spawnTime seconds at the start point, beginning at zero scale.
	/// </summary>
	IEnumerator spawn() {
		while (true) {
			WaveObject wo = new WaveObject ();
			wo.t = 0;
			wo.obj = Instantiate (ObjectPrefab);
			wo.obj.transform.SetParent (transform, false);
			wo.obj.transform.localPosition = LocalPosStart;
			wo.obj.transform.localScale = Vector3.zero;

			Renderer r = wo.obj.GetComponent<Renderer> ();
			if (r != null) {
				r.material.color = waveColor;

				r.sortingOrder = sortOrder;
			}
			objects.Add (wo);
			yield return new WaitForSeconds (spawnTime);

		}
	}

	IEnumerator move() {
		while (true) {
			for (int i = 0; i < objects.Count; i++)  {
				WaveObject wo = objects [i];
				// speed is the travel time in seconds, so a larger value is slower.
				wo.t += Time.deltaTime/speed;
				wo.obj.transform.localPosition = Vector3.Lerp (LocalPosStart, LocalPosEnd, wo.t);
				// Scale grows from 0 to the prefab scale at the midpoint and back to 0 at the end.
				wo.obj.transform.localScale = ObjectPrefab.transform.localScale * (1 - 2 * Mathf.Abs (0.5f - wo.t));
				objects [i] = wo;
				if (wo.t > 1) {
					// Removing inside the forward loop shifts the next element into index i, so i
					// steps back to move it this frame too.
					objects.Remove (wo);
					Destroy (wo.obj);
					i--;
				}
				
			}

			yield return null;
		}
	}
}
