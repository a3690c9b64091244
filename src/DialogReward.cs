/*
 * Sets the dialog title and writes every reward product into a single text as a " -" entry. Each
 * entry lists only the nonzero coins, qual and number and a non-empty tile. Entries are joined
 * with no separator beyond their leading " -".
 */
using TMPro;
using UnityEngine; 
using UnityEngine.UI; 

public class DialogRewardDetails : DialogBaseDetails
{
    public string title;

    public DialogButtonDetails buttonClose;

    public RewardProduct[] rewardProducts;

    public DialogRewardDetails()
        : base(DialogType.reward)
    {
    }
}

public class DialogReward : DialogBase
{
    public TextMeshProUGUI title;

    public TextMeshProUGUI content;

    private DialogRewardDetails rewardDetails;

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
        rewardDetails = details as DialogRewardDetails;
        title.text = rewardDetails.title;
        string rewards = string.Empty;
        foreach (var reward in rewardDetails.rewardProducts)
        {
            // Example: a reward with coins 50 and qual 3 and nothing else gives " - coins:50
            // qual:3".
            string item = " -";
            if (reward.coins > 0)
            {
                item += " coins:" + reward.coins;
            }

            if (reward.qual > 0)
            {
                item += " qual:" + reward.qual;
            }

            // Unlike the numeric fields, the tile is tested for null or empty rather than for
            // being above zero.
            if (!string.IsNullOrEmpty(reward.tile))
            {
                item += " tile:" + reward.tile;
            }

            if (reward.number > 0)
            {
                item += " number:" + reward.number;
            }
            rewards += item;
        }
        content.text = rewards;
    }
}
