/*
 * Sets the attached camera to render a depth texture at start, but only when its depth texture
 * mode is still None.
 */
using UnityEngine;
using Object = UnityEngine.Object;

[RequireComponent(typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour
{
    void Start()
    {
        Set();
    }

    void Set()
    {
        if (GetComponent<Camera>().depthTextureMode == DepthTextureMode.None)
        {
            GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
