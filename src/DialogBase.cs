using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The dialog kinds; DialogSystem maps each to the path of its prefab.
/// </summary>
public enum DialogType
{
    confirm,
    gameEnd,
    versus,
    waiting,
    forfeit,
    connectionError,
    confirmPurchase,
    confirmPurchaseMissing,
    openBooster,
    reward,
    nameChange,
    openChest,
    warning,
    tutorial,
    tutorialRewards
}

/// <summary>
/// What every dialog is created with: its type, the backdrop opacity while it is on top, the time
/// its show, hide and backdrop fades take, and an action run when it closes.
/// </summary>
public class DialogBaseDetails
{
    public DialogType type;
    public float opacity = 0.5f;
    public float fadeTime = 0.3f;
    public UnityAction closeAction;

    public DialogBaseDetails(DialogType type)
    {
        this.type = type;
    }
}

/// <summary>
/// One dialog button: its label and what it does before the dialog closes (null: only close).
/// </summary>
public class DialogButtonDetails
{
    public string buttonTitle;
    public UnityAction action;
}

/// <summary>
/// Base of the dialog scripts. DialogSystem calls setDetails on the new instance, then initialize,
/// and show each time the dialog becomes the top one; a dialog closes through close, which runs the
/// details' closeAction and then HideAndClose. Once hidden it raises onClosed, and DialogSystem
/// removes and destroys it.
/// </summary>
public class DialogBase : MonoBehaviour
{
    public delegate void OnClosed(DialogBase dialog);
    public event OnClosed onClosed;

    /// <summary>
    /// For a dialog whose backdrop opacity changes while it is shown; DialogSystem then fades the
    /// backdrop to baseDetails.opacity.
    /// </summary>
    public delegate void OnOpacityChanged(DialogBase dialog);
    public event OnOpacityChanged onOpacityChanged;

    private bool mClosing;

    public DialogBaseDetails baseDetails { get; private set; }

    public virtual void setDetails(DialogBaseDetails details)
    {
        baseDetails = details;
    }

    /// <summary>
    /// Starts the dialog shrunk to nothing, so show can grow it in.
    /// </summary>
    public virtual void initialize()
    {
        transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Grows the dialog to full size over the fade time.
    /// </summary>
    public virtual void show()
    {
        gameObject.SetActive(true);
        StartCoroutine(ValmeniaTween.scale(transform, Vector3.one, baseDetails.fadeTime, ValmeniaTweenCurve.cosine));
    }

    public virtual void close()
    {
        doCloseActions();
    }

    /// <summary>
    /// The backdrop behind this dialog was tapped. Dialogs close through their own buttons, so the
    /// tap does nothing unless a dialog overrides this.
    /// </summary>
    public virtual void modalityClicked()
    {
    }

    /// <summary>
    /// Runs the details' closeAction once and closes the dialog.
    /// </summary>
    public void doCloseActions()
    {
        if (mClosing)
        {
            return;
        }
        if (baseDetails != null && baseDetails.closeAction != null)
        {
            baseDetails.closeAction();
        }
        HideAndClose();
    }

    /// <summary>
    /// Shrinks the dialog away over the fade time and then raises onClosed; later calls do
    /// nothing.
    /// </summary>
    public void HideAndClose()
    {
        if (mClosing)
        {
            return;
        }
        mClosing = true;
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(hide());
        }
        else
        {
            closed();
        }
    }

    private IEnumerator hide()
    {
        yield return ValmeniaTween.scale(transform, Vector3.zero, baseDetails == null ? 0f : baseDetails.fadeTime, ValmeniaTweenCurve.cosine);
        closed();
    }

    private void closed()
    {
        if (onClosed != null)
        {
            onClosed(this);
        }
    }
}
