/*
 * Moves a projector shadow to follow a target's x and y while keeping its own z. SetTarget
 * switches the projector on, ReleaseTarget switches it off, and Update follows only while it is
 * on.
 */
using UnityEngine;

public class ShadowHandler : MonoBehaviour {
	private Projector shadowCaster;
	private Transform followTarget;

	// Use this for initialization
	void Start() {
		shadowCaster = GetComponent<Projector>();
		shadowCaster.enabled = false;
	}

	// Update is called once per frame
	void Update() {
		if (shadowCaster.enabled) {
			transform.position = new Vector3(followTarget.position.x, followTarget.position.y, transform.position.z);
		}
	}

	public void SetTarget(Transform target) {
		followTarget = target;
		shadowCaster.enabled = true;
	}

	public void ReleaseTarget() {
		shadowCaster.enabled = false;
	}


}
