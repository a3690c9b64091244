/*
 * A warning dialog with an optional title and content text and a single button. With button
 * details, the button shows their title, runs the given action if there is one, and then closes
 * the dialog. Without details, it reads "ok" and only closes. Closing clears the button's
 * listeners before hiding.
 */
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class DialogWarningDetails : DialogBaseDetails
{
    public string title;
    public string content;
    public DialogButtonDetails buttonYes;

    public DialogWarningDetails()
        : base(DialogType.warning)
    {
        this.opacity = 0.8f;
    }
}

public class DialogWarning : DialogBase
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI content;
    public Button buttonYes;
    public TextMeshProUGUI buttonYesText;

    private DialogWarningDetails warningDetail;

    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        warningDetail = details as DialogWarningDetails;
        // The title and content texts may be left unassigned, in which case those values are not
        // shown.
        if (title != null)
        {
            title.text = warningDetail.title;
        }

        if (content != null)
        {
            content.text = warningDetail.content;
        }

        if (warningDetail.buttonYes != null)
        {
            DialogButtonDetails btnDetail = warningDetail.buttonYes;
            buttonYesText.text = btnDetail.buttonTitle;
            // Old listeners are cleared first. The caller's action is added before `close`, so it
            // runs before the dialog hides.
            buttonYes.onClick.RemoveAllListeners();
            if (btnDetail.action != null)
            {
                buttonYes.onClick.AddListener(btnDetail.action);
            }

            buttonYes.onClick.AddListener(this.close);
        }
        else
        {
            // This path adds `close` without clearing first and depends on `close` having cleared
            // the listeners on the previous use.
            buttonYesText.text = "ok";
            buttonYes.onClick.AddListener(this.close);
        }
    }

    public override void show()
    {
        base.show();
    }

    /// <summary>
    /// Unlike the versus and waiting dialogs, this close hides through `HideAndClose` after
    /// clearing the listeners, rather than calling the base `close`.
    /// </summary>
    public override void close()
    {
        buttonYes.onClick.RemoveAllListeners();
        HideAndClose();
    }
}
