using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match result: victory or defeat, the stars won, the rewards, the league score before and
/// after, and the scene to go to when the dialog is left (empty: stay).
/// </summary>
public class DialogGameEndDetails : DialogBaseDetails
{
    public bool victory;
    public int starScore;
    public MatchReward[] rewards;
    public RewardProduct[] advRewards;
    public bool levelUp;
    public int eventScoreStart;
    public int eventScoreEnd;
    public OngoingLeagueEventInfo eventInfo;
    public string nextScene;

    public DialogGameEndDetails()
        : base(DialogType.gameEnd)
    {
        this.opacity = 0.8f;
    }
}

/// <summary>
/// Shows the match result. The continue button closes the dialog and loads the next scene.
/// </summary>
public class DialogGameEnd : DialogBase
{
    public TextMeshProUGUI title;
    public GameObject[] stars;
    public TextMeshProUGUI rewards;
    public GameObject levelUp;
    public TextMeshProUGUI eventName;
    public TextMeshProUGUI eventScore;
    public Button buttonContinue;
    public TextMeshProUGUI buttonContinueText;

    private DialogGameEndDetails gameEndDetail;

    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        gameEndDetail = details as DialogGameEndDetails;

        if (title != null)
        {
            title.text = Localization.getLocalization(gameEndDetail.victory ? "dialog_victory" : "dialog_defeat");
        }

        if (stars != null)
        {
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].SetActive(i < gameEndDetail.starScore);
            }
        }

        if (rewards != null)
        {
            rewards.text = rewardText();
        }

        if (levelUp != null)
        {
            levelUp.SetActive(gameEndDetail.levelUp);
        }

        if (gameEndDetail.eventInfo != null)
        {
            if (eventName != null)
            {
                eventName.text = gameEndDetail.eventInfo.name;
            }
            if (eventScore != null)
            {
                eventScore.text = gameEndDetail.eventScoreStart + " > " + gameEndDetail.eventScoreEnd
                    + " / " + gameEndDetail.eventInfo.eventLeagueMaxScore;
            }
        }

        if (buttonContinueText != null)
        {
            buttonContinueText.text = Localization.getLocalization("btn_continue");
        }
        buttonContinue.onClick.RemoveAllListeners();
        buttonContinue.onClick.AddListener(this.close);
    }

    /// <summary>
    /// One " -" item per reward with its positive parts, end rewards first.
    /// </summary>
    private string rewardText()
    {
        string text = string.Empty;
        if (gameEndDetail.rewards != null)
        {
            foreach (MatchReward reward in gameEndDetail.rewards)
            {
                text += " -" + (reward.coins > 0 ? " coins:" + reward.coins : "")
                    + (reward.qual > 0 ? " qual:" + reward.qual : "");
            }
        }
        if (gameEndDetail.advRewards != null)
        {
            foreach (RewardProduct reward in gameEndDetail.advRewards)
            {
                text += " -" + (reward.coins > 0 ? " coins:" + reward.coins : "")
                    + (reward.qual > 0 ? " qual:" + reward.qual : "")
                    + (!string.IsNullOrEmpty(reward.tile) ? " tile:" + reward.tile + " number:" + reward.number : "");
            }
        }
        return text;
    }

    public override void show()
    {
        base.show();
        AudioManager.Instance.PlaySound(gameEndDetail.victory ? SfxSingle.match_win : SfxSingle.match_lose);
    }

    /// <summary>
    /// The next scene is taken out of the details, so a second close cannot load it again.
    /// </summary>
    public override void close()
    {
        buttonContinue.onClick.RemoveAllListeners();
        string next = gameEndDetail.nextScene;
        gameEndDetail.nextScene = null;
        base.close();
        if (!string.IsNullOrEmpty(next))
        {
            Engine.Instance.sceneHelper.LoadScene(next);
        }
    }
}
