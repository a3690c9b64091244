/// <summary>
/// Connection, exit, old version and maintenance notices of the Engine. useTitle false hides the
/// title line. The back button quits the application on this dialog (DialogSystem).
/// </summary>
public class DialogConnectionErrorDetails : DialogConfirmDetails
{
    public bool useTitle = true;

    public DialogConnectionErrorDetails()
        : base(DialogType.connectionError)
    {
    }
}

public class DialogConnectionError : DialogConfirm
{
    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        if (title != null)
        {
            title.gameObject.SetActive((details as DialogConnectionErrorDetails).useTitle);
        }
    }
}
