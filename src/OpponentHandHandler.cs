/*
 * Keeps a hidden hand of opponent tiles in step with the hand count in the match's game data. If
 * the splash check passes on start, it subscribes to the match controller's hand-update event and
 * fills the hand, and it unsubscribes on destroy. New tiles are created under preset slots,
 * hidden, and have their Dragable removed. DealHand moves the tiles onto their slots.
 * getRandomTile hands out the first tile for play, or builds a new one when the hand is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OpponentHandHandler : MonoBehaviour {
    private bool mHandInitialized = false;
    private Vector3[] lerpTargets;

    public GameObject  tilePrefab;
    private GameObject[]  tileObj;

    public GameObject[] testEnemySlots;
    private List<Tile> mHandTiles = new List<Tile>();

    private HudController mHudController;
    private MatchController mMatch;

    public List<Tile> handTiles {
        get { return mHandTiles; }
    }

    private void Start() {
        if(Engine.Instance.checkIfSplashscreenStarted()) {
            mHudController = FindObjectOfType<HudController>();

            mMatch = Engine.Instance.matchController;
            // This subscription is removed in OnDestroy, so the controller stops calling the
            // handler once the object is gone.
            mMatch.onHandUpdate += OnHandUpdate;

            //initialize starting hand on match already started
            if(mMatch.hasGamedata) {
                updateHandTiles();
            }
        }
    }

    private void OnHandUpdate(GameData gameData, bool isBoardInitialized) {
        if(mMatch.hasGamedata) {
            updateHandTiles();
        }
    }

    private void OnDestroy() {
        if(mMatch != null) {
            mMatch.onHandUpdate -= OnHandUpdate;
        }
    }
    
    private void updateHandTiles() {
        //fill up empty hand slots (tiles actually in pool)
        int unitsCount = mMatch.matchType == MatchController.MatchType.local ? mMatch.gameData.localOpponentHandCount : mMatch.gameData.opponentHandCount;

        // Tiles are only ever added here, never removed, so a smaller hand leaves the existing
        // tiles untouched. The hand is shifted once, when it is first filled.
        if(mHandTiles.Count < unitsCount) {
            // On the first fill, the hand object shifts along its local negative x by one unit per
            // tile, for example 5 units for five tiles.
            if(mHandTiles.Count == 0) {
                transform.Translate(-Vector3.right * unitsCount);
            }
            // The arrays are rebuilt at the new size, and only the entries from the old count
            // upward are filled. testEnemySlots must hold at least unitsCount entries.
            tileObj = new GameObject[unitsCount];
            lerpTargets = new Vector3[unitsCount];

            // Only the missing tiles are made.
            for(int i = mHandTiles.Count; i < unitsCount; i++) {
                GameObject slot = testEnemySlots[i];
                tileObj[i] = Instantiate(tilePrefab);

                tileObj[i].transform.SetParent(slot.transform);
                // Tiles wait at the fixed world point (20, 20, 0) until DealHand moves them onto
                // their slots.
                tileObj[i].transform.position = new Vector3(20f, 20f, 0f);
                tileObj[i].transform.localEulerAngles = Vector3.zero;
                tileObj[i].transform.localScale = Vector3.one * .55f;
                LayerHelper.SetLayer(tileObj[i], 0);

                var tile = tileObj[i].GetComponent<Tile>();
                if(tile != null) {
                    Destroy(tile.GetComponent<Dragable>());

                    tile.Status = TileStatus.opponent;
                    tile.setUiMode(Tile.UiMode.hand);
                    tile.animHide();

                    mHandTiles.Add(tile);
                }
            }
        }
    }

    public void DealHand() {
        // Tile i goes to slot i. Destroyed tiles compare equal to null under Unity's object
        // equality, so they are skipped.
        for(int i = 0; i < mHandTiles.Count; i++) {
            if(mHandTiles[i] != null) {
                mHandTiles[i].transform.position = testEnemySlots[i].transform.position;
            }
        }
    }

    /// <summary>
    /// Moves tiles from last to first toward the local origin. Each move takes about 0.2 seconds,
    /// because t rises by 5 per second up to 1, and the arc center is recomputed every frame from
    /// the current position.
    /// </summary>
    IEnumerator dealHand(int handSize) {
        for(int i = handSize - 1; i >= 0; i--) {
            float t = 0;
            float lerpTime = 1.0f;

            while(t < lerpTime) {
                Vector3 center = (mHandTiles[i].transform.localPosition + testEnemySlots[i].transform.position) * 0.35f;
                center = center + new Vector3(0f, 0f, 1f);
                Vector3 startRelCenter = mHandTiles[i].transform.localPosition - center;
                Vector3 endRelCenter = Vector3.zero - center;

                t += (5f * Time.deltaTime);

                mHandTiles[i].transform.localPosition = Vector3.Lerp(startRelCenter, endRelCenter, t) + center;

                yield return null;
            }
        }

        mHandInitialized = true;
    }

    public Tile getRandomTile(MatchUnit unitData) {
        // The first hand tile is reused. It receives the unit data and the opponent owner, then
        // leaves the list, so the hand shrinks by one on each call.
        if(mHandTiles.Count > 0) {
            var firstTile = mHandTiles[0];
            firstTile.setTile(unitData, true);
            firstTile.setOwner(TileOwner.opponent);
            mHandTiles.RemoveAt(0);
            return firstTile;
        }

        // With an empty hand, a new tile is built under slot 0 in the same way as in
        // updateHandTiles, but it is not added to the hand. If the prefab has no Tile, the method
        // returns null.
        GameObject slot = testEnemySlots[0];
        tileObj = new GameObject[1];
        tileObj[0] = Instantiate(tilePrefab);

        tileObj[0].transform.SetParent(slot.transform);
        tileObj[0].transform.position = new Vector3(20f, 20f, 0f);
        tileObj[0].transform.localEulerAngles = Vector3.zero;
        tileObj[0].transform.localScale = Vector3.one * .55f;
        LayerHelper.SetLayer(tileObj[0], 0);

        var tile = tileObj[0].GetComponent<Tile>();

        if(tile != null) {
            Destroy(tile.GetComponent<Dragable>());

            tile.Status = TileStatus.opponent;
            tile.animHide();
            tile.setTile(unitData, true);
            tile.setOwner(TileOwner.opponent);
        }
        return tile;
    }
}
