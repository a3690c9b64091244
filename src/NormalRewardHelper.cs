/*
 * Shows a league number and loads a league background sprite by name; getLocalizations runs at
 * Start and has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NormalRewardHelper : MonoBehaviour
{
    public TextMeshProUGUI leagueText;
    public TextMeshProUGUI eventText;
    public TextMeshProUGUI leagueNumber;

    public Transform advancementRewardHolder;
    public Transform finalRewardsHolder;

    public Image leagueBackGround;

    void Start()
    {
        getLocalizations();
    }

    void getLocalizations()
    {
    }

    public void setLeagueNumber(int number, string image)
    {
        leagueNumber.text = number.ToString();
        // The sprite is loaded from the "2D/" Resources folder; Resources.Load returns null when
        // nothing matches.
        leagueBackGround.sprite = (Sprite)Resources.Load("2D/" + image, typeof(Sprite));
    }
}
