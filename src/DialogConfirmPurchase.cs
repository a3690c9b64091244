using TMPro;

/// <summary>
/// Asks to confirm buying offer; missing, when set, is the currency that will be bought with qual
/// first.
/// </summary>
public class DialogConfirmPurchaseDetails : DialogConfirmDetails
{
    public OfferConfig offer;
    public MissingCurrency missing;

    public DialogConfirmPurchaseDetails()
        : base(DialogType.confirmPurchase)
    {
    }
}

/// <summary>
/// The confirm dialog with the offer's price and, if anything is missing, what it costs extra.
/// </summary>
public class DialogConfirmPurchase : DialogConfirm
{
    public PriceTagHelper price;
    public TextMeshProUGUI missingText;

    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        DialogConfirmPurchaseDetails purchaseDetail = details as DialogConfirmPurchaseDetails;
        if (price != null && purchaseDetail.offer != null)
        {
            price.setPrice(purchaseDetail.offer);
        }
        if (missingText != null)
        {
            missingText.gameObject.SetActive(purchaseDetail.missing != null);
            if (purchaseDetail.missing != null)
            {
                missingText.text = DialogConfirmPurchaseMissing.describe(purchaseDetail.missing);
            }
        }
    }
}
