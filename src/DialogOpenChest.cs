/*
 * Lists what a chest's products contain: coin and qual amounts, and chest token counts by rarity
 * for products with id "chestCt". Each amount is shown by activating the parent object of its
 * text. Units from products that carry a booster are gathered into one array. The action button
 * then gets a second listener that opens a `DialogOpenBoosterPack` dialog with them, and its label
 * changes to the open-booster text.
 */
using System.Collections.Generic;
using NorsaVia.APIWrapper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogOpenChestsDetails : DialogBaseDetails
{
    /// <summary>
    /// List of all Products from the Chest that should be used in the Details Dialog
    /// </summary>
    public Product[] chest;

    public DialogOpenChestsDetails()
        : base(DialogType.openChest)
    {
    }
}

public class DialogOpenChests : DialogBase
{
    /// <summary>
    /// Main Parent: where the tokens object is under
    /// </summary>
    public GameObject tokens;

    public GameObject booster;
    public TextMeshProUGUI coinsText;
    public TextMeshProUGUI qualText;
    public TextMeshProUGUI apText;
    public TextMeshProUGUI tokenCommonText;
    public TextMeshProUGUI tokenUncommonText;
    public TextMeshProUGUI tokenRareText;
    public TextMeshProUGUI tokenEpicText;
    public Button actionButton;

    /// <summary>
    /// Set by `setDetails` from the details passed in; the `as` cast leaves it null for details of
    /// another type.
    /// </summary>
    public DialogOpenChestsDetails chestDetails;

    /// <summary>
    /// Null until the first product with a booster is found; the null check doubles as the test for
    /// whether the open-booster listener is already attached.
    /// </summary>
    private UnitTile[] boosterPack;

    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        chestDetails = details as DialogOpenChestsDetails;
        // The close action is added first, and UnityEvent listeners fire in the order they were
        // added, so it runs before the booster listener.
        actionButton.onClick.AddListener(doCloseActions);
        actionButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = Localization
            .getLocalization("btn_close");
        for (int i = 0; i < chestDetails.chest.Length; i++)
        {
            // The units of every product with a booster go into one pack, opened by a single
            // openBooster listener on top of the close action.
            if (chestDetails.chest[i].booster != null)
            {
                MonoBehaviour.print("<color=red>Open Boosterpack</color>");
                this.booster.SetActive(true);
                if (this.boosterPack == null)
                {
                    actionButton.onClick.AddListener(() => this.openBooster());
                }
                // Copies the pack gathered so far, or an empty one on the first booster, and
                // appends this product's units. Example: boosters of 3 and 5 units give an 8-unit
                // pack.
                List<UnitTile> units = new List<UnitTile>(this.boosterPack ?? new UnitTile[0]);
                units.AddRange(chestDetails.chest[i].booster);
                this.boosterPack = units.ToArray();
                actionButton.GetComponentInChildren<TMPro.TextMeshProUGUI>()
                    .text = Localization.getLocalization("btn_open_booster");
            }

            if (chestDetails.chest[i].coins > 0)
            {
                coinsText.transform.parent.gameObject.SetActive(true);
                coinsText.text = chestDetails.chest[i].coins.ToString();
            }

            if (chestDetails.chest[i].qual > 0)
            {
                qualText.transform.parent.gameObject.SetActive(true);
                qualText.text = chestDetails.chest[i].qual.ToString();
            }

            // Token counts are read only for this product id; other products' `chestTokens` are
            // never touched.
            if (chestDetails.chest[i].productId == "chestCt")
            {
                if (chestDetails.chest[i].chestTokens.ctCom > 0)
                {
                    // The token container is activated before any single rarity row is shown;
                    // otherwise the row would stay hidden under an inactive parent.
                    setTokensObjectToGrid();
                    tokenCommonText.transform.parent.gameObject.SetActive(true);
                    tokenCommonText.text =
                        chestDetails.chest[i].chestTokens.ctCom.ToString();
                }

                if (chestDetails.chest[i].chestTokens.ctUnc > 0)
                {
                    setTokensObjectToGrid();
                    tokenUncommonText.transform.parent
                        .gameObject.SetActive(true);
                    tokenUncommonText.text =
                        chestDetails.chest[i].chestTokens.ctUnc.ToString();
                }

                if (chestDetails.chest[i].chestTokens.ctRare > 0)
                {
                    setTokensObjectToGrid();
                    tokenRareText.transform.parent.gameObject.SetActive(true);
                    tokenRareText.text =
                        chestDetails.chest[i].chestTokens.ctRare.ToString();
                }

                if (chestDetails.chest[i].chestTokens.ctEpic > 0)
                {
                    setTokensObjectToGrid();
                    tokenEpicText.transform.parent.gameObject.SetActive(true);
                    tokenEpicText.text =
                        chestDetails.chest[i].chestTokens.ctEpic.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Activates the shared token container only if it is not active yet, so several token rows can
    /// call it.
    /// </summary>
    private void setTokensObjectToGrid()
    {
        if (!this.tokens.activeSelf)
        {
            this.tokens.SetActive(true);
        }
    }

    /// <summary>
    /// Does nothing while no booster was found; otherwise it passes the gathered units to a new
    /// booster-pack dialog.
    /// </summary>
    private void openBooster()
    {
        if (boosterPack != null)
        {
            DialogOpenBoosterPackDetails details =
                new DialogOpenBoosterPackDetails();
            details.units = boosterPack;
            DialogSystem.instance.createDialog(details);
        }
    }
}
