using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The campaign map: one button per campaign of the config, off while CampaignController finds the
/// campaign locked; a tap starts that campaign's match through matchmaking.
/// </summary>
public class CampaignMapController : MonoBehaviour
{
    public Button campaignButtonPrefab;
    public Transform campaignHolder;

    void Start()
    {
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
            foreach (string campaignId in Engine.Instance.connection.config.campaignDefinitions.Keys)
            {
                string id = campaignId;
                Button button = Instantiate(campaignButtonPrefab, campaignHolder);
                button.name = id;
                button.GetComponentInChildren<TextMeshProUGUI>().text = id;
                button.interactable = Engine.Instance.campaignController.IsUnlocked(id);
                button.onClick.AddListener(delegate { playCampaign(id); });
            }
        }
    }

    public void playCampaign(string campaignId)
    {
        Engine.Instance.createCampaignMatch(campaignId);
        Engine.Instance.sceneHelper.LoadScene("MatchMaking");
    }
}
