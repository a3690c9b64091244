using UnityEngine;

/// <summary>
/// Layer changes that reach a whole hierarchy.
/// </summary>
public static class LayerHelper
{
    /// <summary>
    /// Puts obj and every object below it on layer.
    /// </summary>
    public static void SetLayer(GameObject obj, int layer)
    {
        if (obj == null)
        {
            return;
        }

        obj.layer = layer;
        Transform t = obj.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            SetLayer(t.GetChild(i).gameObject, layer);
        }
    }
}
