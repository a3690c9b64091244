using UnityEngine;

/// <summary>
/// Base of the reward items in the event window and in mails; each kind fills its own texts from
/// the reward.
/// </summary>
public class EventUiReward : MonoBehaviour
{
    public virtual void setReward(CampaignReward reward)
    {
    }
}
