/*
 * Fills a container with one tile per rewarded unit, followed by one coin element and one qual
 * element that always show their amounts, including zero. The tiles are only parented to the
 * container in order and get no positions here. The continue button runs the supplied action and
 * then closes the dialog.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogTutorialRewardsDetails : DialogBaseDetails
{
    public Dictionary<string, UnitTile> units;
    public int coins;
    public int qual;

    public DialogButtonDetails buttonYes;

    public DialogTutorialRewardsDetails()
        : base(DialogType.tutorialRewards)
    {
    }
}

public class DialogTutorialRewards : DialogBase
{
    public RectTransform containerRt;

    public ScrollRect scroll;

    public GameObject uiTilePrefab;

    public Button continueButton;
    public TextMeshProUGUI buttonText;
    public GameObject coinPrefab;
    public GameObject qualPrefab;

    private DialogTutorialRewardsDetails tutorialDetails;

    private RectTransform dialogRt;
    private int tilesPerRow = 3;

    void Awake()
    {
        dialogRt = GetComponent<RectTransform>();
        // The button label is localized once, when the object wakes.
        buttonText.text = Localization.getLocalization("btn_continue");
    }

    public override void setDetails(DialogBaseDetails newDetails)
    {
        //Unit rewards
        base.setDetails(newDetails);
        tutorialDetails = newDetails as DialogTutorialRewardsDetails;
        var units = tutorialDetails.units;
        Debug.Log("Unit count:" + units.Count);

        //Start Grid Position
        int spaceRows = Mathf.Max(0,
            tilesPerRow * Mathf.FloorToInt(units.Count / tilesPerRow) - 1);
        int eggsInLastRows = units.Count % tilesPerRow;

        int i = 0;
        foreach (KeyValuePair<string, UnitTile> u in tutorialDetails.units)
        {
            // Instantiating with the container as parent places each tile under it directly; its
            // scale is then reset to one.
            GameObject eggCopy = Instantiate(uiTilePrefab, containerRt);
            RectTransform eggCopyRt = eggCopy.GetComponent<RectTransform>();
            eggCopyRt.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            SimpleUiTile tile = eggCopy.GetComponent<SimpleUiTile>();
            // Tiles are set up the same way as the revealed tiles in the booster-pack dialog.
            tile.useRarityColors = true;
            tile.useFullTile = true;
            tile.setUnit(u.Value);
            tile.showNumbers = true;
            i++;
        }

        //vanilla currencies
        GameObject coin = Instantiate(coinPrefab, containerRt);
        coin.GetComponentInChildren<TextMeshProUGUI>().text =
            tutorialDetails.coins.ToString();

        GameObject qual = Instantiate(qualPrefab, containerRt);
        qual.GetComponentInChildren<TextMeshProUGUI>().text =
            tutorialDetails.qual.ToString();

        //Button
        continueButton.onClick.RemoveAllListeners();
        continueButton.onClick.AddListener(tutorialDetails.buttonYes.action);
        continueButton.onClick.AddListener(close);
    }

    public override void close()
    {
        // Clearing the listeners first means a tap during hiding no longer triggers the action.
        continueButton.onClick.RemoveAllListeners();
        HideAndClose();
    }
}
