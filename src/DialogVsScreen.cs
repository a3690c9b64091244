/*
 * A versus screen. It names the opponent in the upper slot and the player in the lower slot, and
 * loads each one's avatar into the matching image through `ValmeniaUtilities.loadAvatar`.
 * `initialize` and `show` are overridden with empty bodies, so the base versions do not run for
 * this dialog, while `close` still uses the base behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogVsSreenDetails : DialogBaseDetails
{
    public string playerName;
    public string opponentName;
    public string playerAvatar;
    public string opponentAvatar;

    public DialogVsSreenDetails()
        : base(DialogType.versus)
    {
    }
}

public class DialogVsSreen : DialogBase
{
    public Image upperAvatar;
    public TextMeshProUGUI upperName;

    public Image lowerAvatar;
    public TextMeshProUGUI lowerName;

    private Animator mAnimator;

    private DialogVsSreenDetails vscreenDetail;

    // Use this for initialization
    void Start()
    {
        mAnimator = GetComponentInChildren<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        vscreenDetail = details as DialogVsSreenDetails;

        // The opponent goes in the upper slot and the player in the lower one, even though the
        // details list the player first.
        upperName.text = vscreenDetail.opponentName;
        lowerName.text = vscreenDetail.playerName;

        ValmeniaUtilities.loadAvatar(upperAvatar, vscreenDetail.opponentAvatar,
            false, true);
        ValmeniaUtilities.loadAvatar(lowerAvatar, vscreenDetail.playerAvatar,
            false, true);
    }


    /// <summary>
    /// Left empty on purpose of the override: the base `initialize` is not called.
    /// </summary>
    public override void initialize()
    {
    }

    public override void show()
    {
    }

    public override void close()
    {
        base.close();
    }
}
