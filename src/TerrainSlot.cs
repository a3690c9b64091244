/*
 * A board hex slot. SetTerrainSpecial creates a terrain prefab chosen by name under earthBender
 * and keeps its renderer and original shared material. Hover darkening tints that renderer's
 * material and later restores the original. highligth flashes the terrain green and back with a
 * coroutine that stopHighligth can cancel. hideTerrainObject cancels any flash, then lowers and
 * destroys the terrain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TerrainSlot : Slot {

	public int hexId;

    public TerrainType special;

    // holds the terrain type for me!
    public GameObject[] terrainPrefab;
    public GameObject earthBender;

    // Terrain
    private GameObject mTerrainGameObject;
    private TerrainObject mTerrainObject;


    // Renderer
    internal Renderer mRenderer;
    private Material mOldMaterial;

    /// <summary>
    /// Counts any child of the slot as occupying it, whatever the child is.
    /// </summary>
    public bool isOccupied { get { return transform.childCount > 0; } }

	public string boardId;

	/// <summary>
	/// Only normal and hover change the material; the other states are just recorded.
	/// </summary>
	public enum Darkening { brigth = 0, normal = 1, hover = 2, dark = 3 };
	private Darkening mDarkeningState = Darkening.normal;

	
	/// <summary>
	/// Each frame lerps from the current scale, not the starting one, so the change slows as it
	/// nears the target. tCur reaches 1 after about a second of frames, and the final scale is then
	/// set exactly.
	/// </summary>
	public IEnumerator scaleInTerrainObject(GameObject go, float targetScale, bool destroyafter=false)
	{
		float tCur = 0;
		while (tCur < 1)
		{
			tCur += Time.deltaTime;
			var currentScale = Mathf.Lerp(go.transform.localScale.x, targetScale, tCur);
			go.transform.localScale = new Vector3(currentScale, currentScale, currentScale);
			yield return null;
		}
		go.transform.localScale = new Vector3(targetScale, targetScale, targetScale);
		
			if (destroyafter)
			{
				Destroy(go);
			}
		

	}

	public void hideTerrainObject(float delay = 0) {
		if (mTerrainObject != null) {
			// The flash is cancelled and the original material restored before the terrain lowers
			// over half a second, after the given delay, and is destroyed.
			stopHighligth();
			mTerrainObject.Lower(.5f, delay, true);
		}
	}

    public void SetTerrainSpecial(string name)
    {
        Vector3 pos = transform.position;
        // The terrain is placed at the slot's x and y with z at 0.
        pos.z = 0f;
        Vector3 playerPos = transform.position;
        playerPos.z = 0f;
        // Prefab indices by name: null gives 10 (Normal); mountain through ice use 0 to 9 in the
        // order checked below. The water entry may be null, in which case nothing is created.
        if (name == null)
        {
            special = TerrainType.Normal;
            mTerrainGameObject = Instantiate(terrainPrefab[10], earthBender.transform);
            playerPos.z = 0f;

        }
        else if (name.Equals("mountain"))
        {
            special = TerrainType.Mountain;
            mTerrainGameObject = Instantiate(terrainPrefab[0], earthBender.transform);
            playerPos.z = 0f;



        }
        else if (name.Equals("water"))
        {
            special = TerrainType.Water;
            if (terrainPrefab[1] != null)
            {
                mTerrainGameObject = Instantiate(terrainPrefab[1], earthBender.transform);
                playerPos.z = 0f;
            }

        }
        else if (name.Equals("hill"))
        {
            special = TerrainType.Hill;
            mTerrainGameObject = Instantiate(terrainPrefab[2], earthBender.transform);
            playerPos.z = 0f;

        }
        else if (name.Equals("forest"))
        {
            special = TerrainType.Forest;
            mTerrainGameObject = Instantiate(terrainPrefab[3], earthBender.transform);
            playerPos.z = 0f;

        }
        else if (name.Equals("plains"))
        {
            special = TerrainType.Plains;
            mTerrainGameObject = Instantiate(terrainPrefab[4], earthBender.transform);
            playerPos.z = 0f;

        }
        else if (name.Equals("swamp"))
        {
            special = TerrainType.Swamp;
            mTerrainGameObject = Instantiate(terrainPrefab[5], earthBender.transform);
            playerPos.z = 0f;

        }
        else if (name.Equals("ruins"))
        {
            special = TerrainType.Ruins;
            mTerrainGameObject = Instantiate(terrainPrefab[6], earthBender.transform);
            playerPos.z = 0f;

        }
        else if (name.Equals("desert"))
        {
            special = TerrainType.Desert;
            mTerrainGameObject = Instantiate(terrainPrefab[7], earthBender.transform);
            playerPos.z = 0f;

        }
        else if (name.Equals("fort"))
        {
            special = TerrainType.Fort;
            mTerrainGameObject = Instantiate(terrainPrefab[8], earthBender.transform);
            playerPos.z = 0f;

        }
        else if (name.Equals("ice"))
        {
            special = TerrainType.Ice;
            mTerrainGameObject = Instantiate(terrainPrefab[9], earthBender.transform);
            playerPos.z = 0f;

        }
        else
        {
            // An unknown name leaves special and any earlier terrain object as they were.
            Debug.Log("<color=red>no special found for" + name + "</color>");
        }


        // Still null after a first call with an unknown name, or with water and no water prefab.
        if (mTerrainGameObject != null)
        {

            mTerrainGameObject.transform.position = pos;
            mTerrainObject = mTerrainGameObject.GetComponent<TerrainObject>();
            if (mTerrainObject != null)
            {
                mTerrainObject.type = special;
            }

            //rendering
            mRenderer = mTerrainGameObject.GetComponentInChildren<Renderer>();
            // The shared material is saved before any .material access, so returning to normal
            // puts back the original after hover has made a per-renderer copy. The prefab needs a
            // Renderer in its children.
            mOldMaterial = mRenderer.sharedMaterial;
        }
    }

	private Renderer highlightRenderer;
	private Material highlightOldMaterial;
	private Material highlightMaterial;
	private Coroutine highligthCo;

	public void TileEnter () {
		SetDarkening (Darkening.hover);
	}

	public void TileExit () {
		SetDarkening (Darkening.normal);
	}

	/// <summary>
	/// For hover, reading mRenderer.material gives this renderer its own material copy, which is
	/// then tinted with ClientConfig.highlight; normal puts the saved shared material back.
	/// </summary>
	public void SetDarkening(Darkening darkening) {
		switch (darkening) {
		case Darkening.normal:
				if (mRenderer != null)
				{
					mRenderer.material = mOldMaterial;
				}
			break;
		case Darkening.hover:
				if (mRenderer != null)
				{
					mRenderer.material.color = ClientConfig.highlight;
				}
			break;
		}
		mDarkeningState = darkening;
	}

	/// <summary>
	/// Can be called when no flash is running; both checks then skip their steps.
	/// </summary>
	public void stopHighligth () {
		if (highligthCo != null) {
			StopCoroutine (highligthCo);
		}
		if (highlightRenderer != null && highlightOldMaterial != null) {
			highlightRenderer.material = highlightOldMaterial;
		}
		highligthCo = null;
	}

	/// <summary>
	/// Needs a terrain object from SetTerrainSpecial. The shared material is read first, and
	/// .material then makes the instance that gets tinted.
	/// </summary>
	public void highligth (float time) {
		highlightRenderer = mTerrainGameObject.GetComponentInChildren<Renderer>();
		highlightOldMaterial = highlightRenderer.sharedMaterial;
		highlightMaterial = highlightRenderer.material;
		highligthCo = StartCoroutine (highligthIE (time));
	}

	private IEnumerator highligthIE (float time) {
		int colorId = Shader.PropertyToID ("_Color");
		highlightRenderer.material = highlightMaterial;
		Color startColor = highlightMaterial.GetColor (colorId);
		Color endColor = Color.green;

		// The flash has two halves, each taking time/2; for example, time 1 gives 0.5 s to green
		// and 0.5 s back. Color.Lerp clamps the t values above 1 that the last step can reach.
		float lerpTime = time/2;
		float t = 0;

		while (t <= 1) {
			t += Time.deltaTime / lerpTime;
			Color currentColor = Color.Lerp (startColor, endColor, t);
			highlightMaterial.SetColor (colorId,  currentColor);
			yield return null;
		}

		t = 0;
		while (t <= 1) {
			t += Time.deltaTime / lerpTime;
			Color currentColor = Color.Lerp (endColor, startColor, t);
			highlightMaterial.SetColor (colorId,  currentColor);
			yield return null;
		}
		// The original material is restored and the handle cleared, so a later stopHighligth has
		// no running flash to stop.
		highlightRenderer.material = highlightOldMaterial;
		highligthCo = null;
	}
           

}
