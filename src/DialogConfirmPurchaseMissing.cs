/// <summary>
/// Offers to buy the coins or ability points the player lacks with qual; the caller gives the
/// buttons, the text is made from missing.
/// </summary>
public class DialogConfirmPurchaseMissingDetails : DialogConfirmDetails
{
    public MissingCurrency missing;

    public DialogConfirmPurchaseMissingDetails()
        : base(DialogType.confirmPurchaseMissing)
    {
    }
}

public class DialogConfirmPurchaseMissing : DialogConfirm
{
    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        DialogConfirmPurchaseMissingDetails missingDetail = details as DialogConfirmPurchaseMissingDetails;
        if (missingDetail.title == null)
        {
            setText(title, Localization.getLocalization("dialog_purchase_missing_title"));
        }
        if (missingDetail.content == null && missingDetail.missing != null)
        {
            setText(content, describe(missingDetail.missing));
        }
    }

    /// <summary>
    /// The text that names what is missing and its price in qual, from the localization with the
    /// parameters coins, abilityPoints and qual.
    /// </summary>
    public static string describe(MissingCurrency missing)
    {
        LocalizationParameter[] parameters = {
            new LocalizationParameter { Key = "coins", Value = missing.coins.ToString() },
            new LocalizationParameter { Key = "abilityPoints", Value = missing.abilityPoints.ToString() },
            new LocalizationParameter { Key = "qual", Value = missing.qualCost.ToString() } };
        return Localization.getLocalization("dialog_purchase_missing_content", parameters);
    }
}
