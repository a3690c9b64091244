using UnityEngine;

public class ObjectRotator : MonoBehaviour {
    public float rpm = 6.0f;

    // Update is called once per frame
    void Update () {
        // Six degrees per second is one turn per minute, so rpm 6 gives 36 degrees per second
        // around Z.
        transform.Rotate(0, 0, 6.0f * rpm * Time.deltaTime);
    }
}
