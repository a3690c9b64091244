/// <summary>
/// Asks whether to give up the match; the caller gives the yes and no buttons.
/// </summary>
public class DialogForfeitDetails : DialogConfirmDetails
{
    public DialogForfeitDetails()
        : base(DialogType.forfeit)
    {
    }
}

/// <summary>
/// The forfeit question with its own sound; the texts come from the localization when the details
/// give none.
/// </summary>
public class DialogForfeit : DialogConfirm
{
    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        DialogForfeitDetails forfeitDetail = details as DialogForfeitDetails;
        if (forfeitDetail.title == null)
        {
            setText(title, Localization.getLocalization("dialog_forfeit_title"));
        }
        if (forfeitDetail.content == null)
        {
            setText(content, Localization.getLocalization("dialog_forfeit_content"));
        }
    }

    public override void show()
    {
        base.show();
        AudioManager.Instance.PlaySound(SfxSingle.UI_dialog_forfeit);
    }
}
