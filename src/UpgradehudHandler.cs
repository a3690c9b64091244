/*
 * Renders the upgrade HUD from what UpgradeHandler pushes in: a centered row of sacrifice
 * thumbnails, the resulting unit's powers, title, experience fill and direction bars, and the
 * upgrade price. Thumbnails are pooled in SelectedTiles and reused by index. Clicking one asks
 * UpgradeHandler to remove that id, and the change comes back here through setSacrifices.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UpgradehudHandler : MonoBehaviour
{
	public Image unitImg;

	public TMPro.TextMeshProUGUI sw, nw, n, ne, se, s;

	public WaveImage xpFill;

	public Button upgButton;
	public PriceTagHelper upgButtonPrice;

	public GameObject selectedContainer;
	public GameObject selectedPrefab;

	private RectTransform selectedContainerRect;

	public UpgradeHandler upgHandler;

	private DeckEditorController deckEditor;

	public FilterReset reset;

	public TMPro.TextMeshProUGUI title;

	public UpgradeDirectionsHelper directions;

	private Vector2 xpFill_delta;
	private RectTransform xpFillRt;

	private List<SimpleUiTile> SelectedTiles = new List<SimpleUiTile>();
	// Start is called before the first frame update
	void Start()
	{
		xpFillRt = xpFill.GetComponent<RectTransform>();
		// Full fill size, kept so that later heights are fractions of it.
		xpFill_delta = xpFillRt.sizeDelta;
		selectedContainerRect = selectedContainer.GetComponent<RectTransform>();
		if (Engine.Instance.checkIfSplashscreenStarted()) {
			deckEditor = Engine.Instance.deckEditorController;
		}
	}

	// Update is called once per frame
	void Update()
	{
	}

	public void setShow(bool show)
	{
		// The filter reset is clicked on every show and every hide.
		reset.Click();
		if (show) {
			transform.localPosition = Vector3.zero;
			upgButton.interactable = false;
		}
		else {
			destroySelected();
			transform.localPosition = new Vector3(2000, 0, 0);
		}
	}

	public void destroyItemFromScarifices (string id)
    {
		upgHandler.removeSacrifice(id);
    }

	private void destroySelected()
	{
		foreach (SimpleUiTile st in SelectedTiles) {
			Destroy(st.gameObject);
		}
		SelectedTiles.Clear();
	}

	public void setSacrifices(IList<string> sacrificeIds)
	{
		// The upgrade button is usable only while at least one sacrifice is selected.
		upgButton.interactable = sacrificeIds.Count > 0;
		if (sacrificeIds.Count > 0) {
			float spacing = 135;
			float width = selectedContainerRect.sizeDelta.x;
			Vector2 posOffset = new Vector2(-width / 2, 0);
			// Spacing is 135 unless the container is too narrow. Example: width 540 with 3 ids
			// keeps 135, a spread of 270, so the row starts at -135 and tiles land at -135, 0 and
			// 135. With one id the float division by zero gives infinity, so 135 is kept and the
			// single tile sits at 0.
			Vector2 delta = new Vector2(Mathf.Min(spacing, width / (sacrificeIds.Count - 1)), 0);

			//centering
			if ((sacrificeIds.Count - 1) * delta.x < width) {
				float diff = ((sacrificeIds.Count - 1) * delta.x);
				posOffset.x = -diff / 2;
			}

			for (int i = 0; i < sacrificeIds.Count; i++) {
				RectTransform rt = null;
				SimpleUiTile tile = null;
				if (i >= SelectedTiles.Count) {
					GameObject g = Instantiate(selectedPrefab);

					rt = g.GetComponent<RectTransform>();

					tile = g.GetComponent<SimpleUiTile>();
					tile.sacrificeId = sacrificeIds[i];
					tile.gameObject.AddComponent<Button>();
					Button b = tile.gameObject.GetComponent<Button>();
					b.onClick.RemoveAllListeners();
					// The delegate reads tile.sacrificeId at click time, so the id written on each
					// refresh is the one removed.
					b.onClick.AddListener(delegate ()
					{
						destroyItemFromScarifices(tile.sacrificeId);
					});

					SelectedTiles.Add(tile);
					tile.showNumbers = false;
					tile.useRarityColors = true;
				}
				else {
					tile = SelectedTiles[i];
					tile.sacrificeId = sacrificeIds[i];
					rt = tile.GetComponent<RectTransform>();
					Button b = tile.gameObject.GetComponent<Button>();
					b.onClick.RemoveAllListeners();
					b.onClick.AddListener(delegate ()
					{
						destroyItemFromScarifices(tile.sacrificeId);
					});
				}
				rt.SetParent(selectedContainerRect, false);
				rt.anchoredPosition = posOffset + (i * delta);

				UnitTile ut = deckEditor.GetTileById(sacrificeIds[i]);
				tile.setUnit(ut);
				tile.updateRarity(ut.rarity);
			}
			if (SelectedTiles.Count > sacrificeIds.Count) {
				// Surplus pooled thumbnails are removed from the end backwards, so RemoveAt never
				// shifts an index still to be visited.
				for (int i = SelectedTiles.Count - 1; i >= sacrificeIds.Count; i--) {
					SimpleUiTile toDestroy = SelectedTiles[i];
					SelectedTiles.RemoveAt(i);
					Destroy(toDestroy.gameObject);
				}
			}
		}
		else {
			destroySelected();
		}
	}

	private void setUnit(UnitTile trainUnit, UnitTile resultUnit)
	{
		// A null train unit only blanks the six power labels; the title, fill and direction bars
		// keep their previous values.
		if (trainUnit == null)
		{
			sw.text = string.Empty;
			nw.text = string.Empty;
			n.text = string.Empty;
			ne.text = string.Empty;
			se.text = string.Empty;
			s.text = string.Empty;
		}
		else
		{
			UnitPowers up = resultUnit.power;
			sw.text = up.sw.ToString();
			nw.text = up.nw.ToString();
			n.text = up.n.ToString();
			ne.text = up.ne.ToString();
			se.text = up.se.ToString();
			s.text = up.s.ToString();

			title.text = "Lv " + resultUnit.level + " " + Localization.getLocalization("unit_name_" + resultUnit.name);

			uint levelReq = deckEditor.getExpToNextLevel(resultUnit);


			float percExp = Mathf.Clamp01((float)resultUnit.exp / levelReq);
			xpFillRt.sizeDelta = new Vector2(xpFill_delta.x, percExp * xpFill_delta.y);

			// Both fractions use the result unit's requirement. Example: a requirement of 100,
			// current exp 20 and result exp 80 give a fill of 0.8 and a dividePos of 0.25.
			float valueExp = Mathf.Clamp01((float)trainUnit.exp / levelReq);
			xpFill.dividePos = percExp > 0 ? valueExp / percExp : 0;

			directions.setTrainDirections(resultUnit.trainDirections);
		}
	}

	public void setSacrificeinfo(sacrificeInfo sacInfo)
	{
		setUnit(sacInfo.unit, sacInfo.resultUnit);
		upgButtonPrice.setPrice(sacInfo.cost, priceType.coins);
		
	}
}
