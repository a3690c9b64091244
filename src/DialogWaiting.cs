/*
 * A waiting dialog holding only a spinner. `show` logs and activates the spinner without calling
 * the base `show`, and `initialize` does nothing. `close` logs and then uses the base close.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogWaitingDetails : DialogBaseDetails
{
    public DialogWaitingDetails()
        : base(DialogType.waiting)
    {
    }
}

public class DialogWaiting : DialogBase
{
    public GameObject spinner;

    private DialogWaitingDetails waitingDetail;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        waitingDetail = details as DialogWaitingDetails;
    }


    public override void initialize()
    {
    }

    /// <summary>
    /// Only the spinner is activated here; the base `show` is not called.
    /// </summary>
    public override void show()
    {
        Debug.Log("-----DialogWaiting--Show-----");
        spinner.SetActive(true);
    }

    public override void close()
    {
        Debug.Log("-----DialogWaiting--close-----");
        base.close();
    }
}
