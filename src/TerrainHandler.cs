/*
 * Maps the terrain prefabs held by a child TerrainSlot to TerrainType keys by object name, then
 * tints or fades their shared materials. Awake caches the shader property IDs and Start builds the
 * dictionary, so setTerrainState and resetTerrain only work after Start has run. Because
 * sharedMaterial is edited, every renderer sharing that material changes with it. animateAlpha
 * fades all objects together over about one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TerrainHandler : MonoBehaviour {

    public GameObject[] terrainObjects;

    /// <summary>
    /// Filled in Start from object names; a second object with the same recognised name makes Add
    /// throw, and unrecognised names get no entry.
    /// </summary>
    public Dictionary<TerrainType, GameObject> terrains = new Dictionary<TerrainType, GameObject>();

    int colorID;
    int terrainAlphaID;


    // Use this for initialization
    void Awake () {
        colorID = Shader.PropertyToID("_Color");
        terrainAlphaID = Shader.PropertyToID("_Alpha");


    }

    void Start()
    {
        // Replaces any array assigned in the inspector with the one from the first TerrainSlot
        // found on this object or its children.
        terrainObjects = GetComponentInChildren<TerrainSlot>().terrainPrefab;
        for (int i = 0; i < terrainObjects.Length; i++)
        {
            // Names must match exactly and case-sensitively; an unmatched object is only logged,
            // but it stays in terrainObjects, so animateAlpha still fades it.
            if (terrainObjects[i].name == "normal")
            {
                terrains.Add(TerrainType.Normal, terrainObjects[i]);
            }
            else if (terrainObjects[i].name =="mountain")
            {
                terrains.Add(TerrainType.Mountain, terrainObjects[i]);
            }
            else if (terrainObjects[i].name =="water")
            {
                terrains.Add(TerrainType.Water, terrainObjects[i]);
            }
            else if (terrainObjects[i].name == "hill")
            {
                terrains.Add(TerrainType.Hill, terrainObjects[i]);
            }
            else if (terrainObjects[i].name == "forest")
            {
                terrains.Add(TerrainType.Forest, terrainObjects[i]);
            }
            else if (terrainObjects[i].name == "plains")
            {
                terrains.Add(TerrainType.Plains, terrainObjects[i]);
            }
            else if (terrainObjects[i].name == "swamp")
            {
                terrains.Add(TerrainType.Swamp, terrainObjects[i]);
            }
            else if (terrainObjects[i].name == "ruins")
            {
                terrains.Add(TerrainType.Ruins, terrainObjects[i]);
            }
            else if (terrainObjects[i].name == "desert")
            {
                terrains.Add(TerrainType.Desert, terrainObjects[i]);
            }
            else if (terrainObjects[i].name == "fort")
            {
                terrains.Add(TerrainType.Fort, terrainObjects[i]);
            }
            else if (terrainObjects[i].name == "ice")
            {
                terrains.Add(TerrainType.Ice, terrainObjects[i]);
            }
            else
            {
                Debug.Log("<color=orange>no terrain found for" + terrainObjects[i].name + "</color>");
            }


        }
    }

    public void setTerrainState(TerrainType type, TerrainState state)
    {        
        // Throws if the type was never registered in Start; the tint goes on the material of the
        // first child Renderer.
        Material material = terrains[type].GetComponentInChildren<Renderer>().sharedMaterial;   
        // Any state not listed leaves the colour as it was.
        switch (state)
        {
            case TerrainState.Enabled:
                material.SetColor(colorID, ClientConfig.normal);
                break;
            case TerrainState.Disabled:
                material.SetColor(colorID, ClientConfig.disabled);
                break;
            case TerrainState.Highlight:
                material.SetColor(colorID, Color.green);
                break;
        }
    }

    public void resetTerrain()
    {
        // Restores the Enabled colour on every registered terrain; setTerrainState does not alter
        // the dictionary, so iterating it here is fine.
        foreach (KeyValuePair<TerrainType, GameObject> terrain in terrains)
        {
            setTerrainState(terrain.Key, TerrainState.Enabled);
        }

        

    }

    /// <summary>
    /// Inspector values that testSelectionOfState passes straight to setTerrainState.
    /// </summary>
    public TerrainState testState;
    public TerrainType testType;

    public void testSelectionOfState()
    {
        setTerrainState(testType, testState);
    }
    /// <summary>
    /// Must be run with StartCoroutine; it waits delay seconds, then fades from the current alpha
    /// to the given one.
    /// </summary>
    public IEnumerator animateAlpha(float alpha, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The start value comes from the first object's own Renderer rather than a child's, so
        // that object needs a Renderer on itself.
        float startAlpha = terrainObjects[0].GetComponent<Renderer>().sharedMaterial.GetFloat(terrainAlphaID);
        float currentAlpha = 0;
        float lerpTime = 1;
        float t = 0;
        while (t <= 1.0f)
        {
            // With lerpTime 1 the fade takes about one second; at 60 fps t grows by about 0.0167 a
            // frame. The loop runs once more after t passes 1, and Mathf.Lerp clamps t, so the
            // last value written is exactly the target alpha.
            t += Time.deltaTime / lerpTime;
            currentAlpha = Mathf.Lerp(startAlpha, alpha, t);
            for (int i = 0; i < terrainObjects.Length; i++)
            {
                terrainObjects[i].GetComponent<Renderer>().sharedMaterial.SetFloat(terrainAlphaID, currentAlpha);
            }

            yield return null;
        }
        yield return null;
    }
}
