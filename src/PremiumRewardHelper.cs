/*
 * Clears the league number label and loads a league background sprite by name; the public
 * getLocalizations runs at Start with an empty body.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class PremiumRewardHelper : MonoBehaviour
{
    public TextMeshProUGUI leagueNumber;
    public TextMeshProUGUI leagueText;
    public TextMeshProUGUI[] topTexts;
    public TextMeshProUGUI eventText;

    public Transform[] premiumRewardHolders;
    public Transform advancementRewardHolder;

    public Image leagueBackGround;
    
    void Start()
    {
        getLocalizations();
    }

    public void getLocalizations()
    {
    }

    public void setLeagueNumber(string image)
    {
        // Unlike the normal reward panel, this one blanks the number label instead of writing one.
        leagueNumber.text = string.Empty;
        leagueBackGround.sprite = (Sprite)Resources.Load("2D/" + image, typeof(Sprite));
    }
}
