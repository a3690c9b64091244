using UnityEngine;
using TMPro;

public class EvenUiRewardCoins : EventUiReward
{
    public TextMeshProUGUI coins;
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	public override void setReward(CampaignReward reward)
	{
		// The base reward setup runs before the coin text is filled.
		base.setReward(reward);

		coins.text = reward.coins.ToString();
	}
}

public class EvenUiRewardQual : EventUiReward
{
    public TextMeshProUGUI qual;
    // Use this for initialization
    void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	public override void setReward(CampaignReward reward)
	{
		base.setReward(reward);

		qual.text = reward.qual.ToString();
	}
}

public class EvenUiRewardTile : EventUiReward
{
	public TextMeshProUGUI count;
	public SimpleUiTile tile;

	// Use this for initialization
	void Start() {
		// Set in Start, so these flags apply once the tile is first enabled.
		tile.showNumbers = false;
		tile.useRarityColors = true;
	}

	// Update is called once per frame
	void Update() {

	}

	public override void setReward(CampaignReward reward)
	{
		base.setReward(reward);

		count.text = reward.number.ToString();
		tile.setTile(reward.tile);
		// Runs after setTile so the rarity colouring applies to the tile just set.
		tile.updateRarity(reward.rarity);
	}
}
