using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Confirm dialog details: a title, a text and up to two buttons. Without buttonYes the dialog
/// gets an "ok" button that only closes; without buttonNo that button is hidden. A null title or
/// content keeps the prefab's own text.
/// </summary>
public class DialogConfirmDetails : DialogBaseDetails
{
    public string title;
    public string content;
    public DialogButtonDetails buttonYes;
    public DialogButtonDetails buttonNo;

    public DialogConfirmDetails()
        : base(DialogType.confirm)
    {
    }

    protected DialogConfirmDetails(DialogType type)
        : base(type)
    {
    }
}

/// <summary>
/// Shows a title and a text with a yes and a no button; each button runs its action, then the
/// dialog closes.
/// </summary>
public class DialogConfirm : DialogBase
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI content;
    public Button buttonYes;
    public TextMeshProUGUI buttonYesText;
    public Button buttonNo;
    public TextMeshProUGUI buttonNoText;

    private DialogConfirmDetails confirmDetail;

    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        confirmDetail = details as DialogConfirmDetails;
        setText(title, confirmDetail.title);
        setText(content, confirmDetail.content);

        DialogButtonDetails yes = confirmDetail.buttonYes ?? new DialogButtonDetails { buttonTitle = "ok" };
        setButton(buttonYes, buttonYesText, yes);

        if (buttonNo != null)
        {
            buttonNo.gameObject.SetActive(confirmDetail.buttonNo != null);
            if (confirmDetail.buttonNo != null)
            {
                setButton(buttonNo, buttonNoText, confirmDetail.buttonNo);
            }
        }
    }

    protected static void setText(TextMeshProUGUI label, string text)
    {
        if (label != null && text != null)
        {
            label.text = text;
        }
    }

    /// <summary>
    /// The caller's action, if any, runs first and is then followed by close.
    /// </summary>
    private void setButton(Button button, TextMeshProUGUI label, DialogButtonDetails btnDetail)
    {
        if (button == null)
        {
            return;
        }
        setText(label, btnDetail.buttonTitle);
        button.onClick.RemoveAllListeners();
        if (btnDetail.action != null)
        {
            button.onClick.AddListener(btnDetail.action);
        }
        button.onClick.AddListener(this.close);
    }

    /// <summary>
    /// Clears the buttons' listeners before closing, so a repeat tap cannot fire them again.
    /// </summary>
    public override void close()
    {
        if (buttonYes != null)
        {
            buttonYes.onClick.RemoveAllListeners();
        }
        if (buttonNo != null)
        {
            buttonNo.onClick.RemoveAllListeners();
        }
        base.close();
    }
}
