/*
 * When the scene starts, reads Engine.Instance into a local variable and then discards it.
 */
using UnityEngine;

public class Loader : MonoBehaviour {
    void Start () {
        Engine engine;
        engine = Engine.Instance;
    }
}
