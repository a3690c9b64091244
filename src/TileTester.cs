/*
 * Lays out a hand of tile slots and animates tiles into them. SetFocusPos widens the slots near a
 * focus x and narrows the rest, moving slots and scaling their tiles. dealPlayerHand moves each
 * tile along an arc into its slot and then lays the hand out evenly. Drag handlers pass tile ids
 * to event subscribers. mHandSlots and mHandTiles are paired by index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TileTester : MonoBehaviour {
    public GameObject tilePrefab;
    public GameObject slotPrefab;
    private GameObject[] tileObj;

    private List<Slot> mHandSlots = new List<Slot>();
    private List<Tile> mHandTiles = new List<Tile>();

    private Vector3[] lerpTargets;

    public RectTransform mRectTransform;

    private Plane mDragPlane;

    private Tile mFocusTile;

    /// <summary>
    /// Slots within this many units of the focus x get extra weight; no slot is scaled past
    /// tileMaxScale.
    /// </summary>
    private const float effectDistance = 7;
    private const float defaultWeigth = 1;
    private const float focusWeigthBonus = 1;
    private const float focusTime = 0;
    private const float tileMaxScale = 1.6f;


    public delegate void OnTileDragStarted(string tileId);
    public event OnTileDragStarted onTileDragStarted;
    public delegate void OnTileDragEnded();
    public event OnTileDragEnded onTileDragEnded;

    // Use this for initialization
    void Start() {
		// Plane with normal (0,0,-1) passing through z = -0.9.
		mDragPlane = new Plane (new Vector3(0, 0, -1),new Vector3(0,0, -0.9f));
    }

    // Update is called once per frame
    void Update() {

        if (Input.GetKeyDown(KeyCode.Return)) {
        }
        if (Input.GetKeyDown(KeyCode.Backspace)) {
        }
    }

	/// <summary>
	/// Requires at least one slot. Each weight is 1 + (7 - dist)/7 within effectDistance, else 1:
	/// dist 0 gives 2 and dist 3.5 gives 1.5. A NaN x gives every slot weight 1, which spaces the
	/// slots evenly at scale 1.
	/// </summary>
	public void SetFocusPos (float x) {
        float dist = 0;
        float height = 2.2f;
        float length = Mathf.Abs (mHandSlots [0].transform.localPosition.x - mHandSlots [mHandSlots.Count - 1].transform.localPosition.x);

        float[] weigths = new float[mHandSlots.Count];
        float weigth = 0;

        int numSlots = mHandSlots.Count;

        // x is clamped to the first and last slots' world x, but the layout below writes local x.
        if(x < mHandSlots[0].transform.position.x) {
            x = mHandSlots[0].transform.position.x;
        } else if (x > mHandSlots[(numSlots) - 1].transform.position.x) {
            x = mHandSlots[(numSlots) - 1].transform.position.x;
        }
        for (int i = 0; i < weigths.Length; i++) {
            if (float.IsNaN(x)) {
                weigths[i] = 1;
            } else {
                dist = Mathf.Abs(mHandSlots[i].transform.position.x - x);
                if (dist < effectDistance) {
                    weigths[i] = 1 + ((effectDistance - dist) / effectDistance) * focusWeigthBonus;
                } else {
                    weigths[i] = 1;
                }
            }
            print("weigths[i]: "+ weigths[i]);
        }

        for (int i = 0; i < weigths.Length; i++) {
            weigth += weigths[i];
        }

        float left = 0;
        for (int i = 0; i < numSlots; i++) {
            // The scale is the slot's share of the total weight times the slot count, capped at
            // 1.6. Weights 2, 1.5 and 1 (sum 4.5) give 1.33, 1 and 0.67, which places the centers
            // at 0.67, 1.83 and 2.67.
            var scale = Mathf.Min((numSlots * (weigths[i] / weigth)), tileMaxScale);


            Vector3 pos = mHandSlots[i].transform.localPosition;
            // Places each slot after the widths of the slots before it, so larger slots take
            // more room.
            pos.x = left + scale / 2;
            left += scale;
            mHandSlots[i].transform.localPosition = pos;


            Tile t = mHandSlots[i].GetComponentInChildren<Tile>();
            if (t != null) {
                t.ScaleTo(scale, 0);
            }
        }

    }
    private IEnumerator dealPlayerHand(int handSize) {
        float t, lerpTime;

        // Deals from the last index to the first, one tile at a time.
        for (int i = handSize - 1; i >= 0; i--) {
            t = 0;
            lerpTime = 1;

            while (t < lerpTime) {
                // The arc center is recomputed each frame from the tile's current position and
                // pushed back 1 on z; Slerp of the two offsets bends the path.
                var center = (((mHandTiles[i].transform.localPosition) + mHandSlots[i].transform.position) * 0.35f);
                center = center + new Vector3(0, 0, 1);
                var startRelCenter = mHandTiles[i].transform.localPosition - center;
                var endRelCenter = mHandSlots[i].transform.localPosition - center;
                // t grows by twice deltaTime, so each tile takes about half a second.
                t += 2 * Time.deltaTime;
                mHandTiles[i].transform.localPosition = Vector3.Slerp(startRelCenter, endRelCenter, t) + center;

				yield return null;
            }
            // Once a tile arrives it is reparented into its slot, which SetFocusPos(0) then lays
            // out.
            mHandTiles[i].setNewParent(mHandSlots[i].transform, true);
        }
        SetFocusPos(0);
    }



    private void DragStart(GameObject go) {
        Tile t = go.GetComponent<Tile>();
        // Raised only when the object carries a Tile, since the tile id is the event's payload.
        if (onTileDragStarted != null && t != null) {
            onTileDragStarted(t.tileId);
        }
    }
    private void DragEnd(GameObject go) {

        // Raised for any dragged object whenever there are subscribers.
        if (onTileDragEnded != null) {
            onTileDragEnded();
        }
    }

    private void OnDestroy() {
        foreach (Tile t in mHandTiles) {

        }

    }
}
