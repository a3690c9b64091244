/*
 * Loads an animation prefab by name from Resources and spawns a still preview of it under
 * spawnPosition on layer 11. When no prefab of that name exists, a generic land, water or air
 * model is chosen from the special tag instead, and that fallback is mirrored and enlarged.
 */
using UnityEngine;

public class RenderHelper : MonoBehaviour
{
    public Transform spawnPosition;

    public void setupRenderObject(string objectName, string special)
    {
        var isDefaultModel = false;

        var prefab =
            Resources.Load<GameObject>("AnimPrefabs/" + objectName);

        // With no prefab of that name, an empty special picks the land fallback, "swimming" picks
        // the water one and "flying" picks the air one.
        if (prefab == null)
        {
            if (string.IsNullOrEmpty(special))

            {
                prefab =
                    Resources.Load<GameObject>("AnimPrefabs/default_land");
            }
            else if (special.Equals("swimming"))
            {
                prefab =
                    Resources.Load<GameObject>("AnimPrefabs/default_water");
            }
            else if (special.Equals("flying"))
            {
                prefab =
                    Resources.Load<GameObject>("AnimPrefabs/default_air");
            }

            isDefaultModel = true;
        }

        print("prefabnam = " + prefab.name);

        // The scale is written on the loaded prefab asset before cloning, so the new instance
        // starts at 0.4.
        prefab.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);

        var preview = Instantiate(prefab, spawnPosition);
        // Disables the first Animator found in the hierarchy, so the preview does not animate.
        preview.GetComponentInChildren<Animator>().enabled = false;
        // Sets layer 11 on the whole hierarchy, not just the root.
        setLayerRecursively(preview, 11);

        preview.transform.localPosition = new Vector3(0, 0, 0);
        // Fallback models get 0.75 with x negated, which mirrors them horizontally. Named models
        // keep the 0.4 scale and have their rotation zeroed instead.
        if (isDefaultModel)
        {
            preview.transform.localScale = new Vector3(-0.75f, 0.75f, 0.75f);
        }
        else
        {
            preview.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Depth-first walk over the hierarchy. Enumerating a Transform yields its direct children, and
    /// the recursion reaches the deeper levels.
    /// </summary>
    private void setLayerRecursively(GameObject gameObject, int layer)
    {
        gameObject.layer = layer;

        foreach (Transform child in gameObject.transform)
        {
            setLayerRecursively(child.gameObject, layer);
        }
    }
}
