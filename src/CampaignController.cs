/*
 * Answers campaign questions for the game by combining campaign definitions from the connection's
 * config with the player's per-campaign progress number. It also keeps a server-pushed table of
 * difficulty names per tier. Progress is compared against 1-based tier numbers to find remaining
 * tiers and pick rewards. A missing connection, config, player or definition never throws here: it
 * falls back to progress 0, unlocked, tiercount tiers or null.
 */
using UnityEngine;
using System.Collections.Generic;

public class CampaignController: MonoBehaviour {

	public delegate void OnCampaignDifficulties();
	/// <summary>
	/// Raised after a new difficulty table is stored, so listeners can read GetDifficulty from then
	/// on.
	/// </summary>
	public event OnCampaignDifficulties onCampaignDifficulties;

	/// <summary>
	/// Max tier used when a campaign has no definition.
	/// </summary>
	public const int tiercount = 5;

	CampaignModel mCampaignModel = new CampaignModel();

	// Use this for initialization
	void Start () {
		// Static event, so this must be paired with the removal in OnDestroy or the destroyed
		// component would keep receiving messages.
		ServerMessageCampaignDifficulties.onMessage+=SetCampaignDifficulties;
	}
	
	// Update is called once per frame
	void Update () {

	}

	void OnDestroy()
	{	
		ServerMessageCampaignDifficulties.onMessage-=SetCampaignDifficulties;
	}

	public CampaignDefinition GetCampaignDefinition(string campaignId)
	{
		Dictionary<string, CampaignDefinition> campaignDefinitions = null;
		// Before the connection or its config exists, every lookup returns null.
		if(Engine.Instance.connection!=null && Engine.Instance.connection.config!=null)
			campaignDefinitions = Engine.Instance.connection.config.campaignDefinitions;
		
		if(campaignDefinitions!=null && campaignDefinitions.ContainsKey(campaignId))
		{
			return campaignDefinitions[campaignId];
		}
		return null;
	}


	/// <summary>
	/// A campaign with no definition or no prerequisite list counts as unlocked.
	/// </summary>
	public bool IsUnlocked(string campaignId)
	{
		Debug.Log("IsUnlocked"+campaignId);
		CampaignDefinition definition = GetCampaignDefinition(campaignId);
		if(definition!=null)
		{
			CampaignPrequisites prequisites = definition.prequisites;
			if(prequisites.campaignIds!=null)
			{
				for(int i=0; i<prequisites.campaignIds.Length; i++)
				{
					// A prerequisite never played reads as progress 0 and locks this campaign.
					if(CampaignProgress(prequisites.campaignIds[i]) <=0)
						return false;
				}
			}
		}
		return true;
	}

	public int CampaignMaxTier(string campaignId)
	{
		CampaignDefinition definition = GetCampaignDefinition( campaignId);
		if(definition!=null)
		{
			return (int)definition.maxTier;
		}
		return tiercount;
	}

	public int CampaignTiersTomax(string campaignId)
	{
		// Example: max tier 5 with progress 3 leaves 2. Progress 7 gives -2, which is clamped to
		// 0.
		int tiersLeft = CampaignMaxTier(campaignId)- CampaignProgress(campaignId);
		if(tiersLeft<0)
			return 0;
		return tiersLeft;
		
	}

	public int CampaignProgress(string campaignId)
	{
		Dictionary<string, uint> campaignProgress = null;
		// Before the player is loaded, every campaign reads as progress 0.
		if(Engine.Instance.playerController.player!=null)
			campaignProgress = Engine.Instance.playerController.player.campaign;

		if(campaignProgress!=null && campaignProgress.ContainsKey(campaignId))
			return (int)campaignProgress[campaignId];

		return 0;
	}
	

	public string GetDifficulty(string campaignId, int tier)
	{
		if(mCampaignModel.difficulties.ContainsKey(campaignId))
		{
			string[] diffArray = mCampaignModel.difficulties[campaignId];
			// Tiers are 1-based: tier 1 reads element 0, and tier 0 or a tier past the array gives
			// null.
			int index = tier-1;
			if(diffArray!=null && index>=0 && index<diffArray.Length)
			{
				Debug.Log(campaignId+":"+tier+"="+ diffArray[index]);
				return diffArray[index];
			}
		}
		Debug.Log(campaignId+":"+tier+"=NULL");
		return null;
	}
	public void SetCampaignDifficulties(ServerMessageCampaignDifficulties message)
	{
			   SetCampaignDifficulties(message.difficulties);
	}

	public void SetCampaignDifficulties(Dictionary<string, string[]> difficulties)
	{
		// Replaces the whole table with the given reference instead of merging.
		mCampaignModel.difficulties = difficulties;
		if(onCampaignDifficulties!=null)
			onCampaignDifficulties();
	}

	//Finnishing campaign first time will have another kind of rewards
	public CampaignReward[] GetCampaignRewards(string campaignId, int tier)
	{
		CampaignDefinition definition = GetCampaignDefinition( campaignId);
		int campaignProgress = CampaignProgress(campaignId);
		if(definition!=null)
		{
			// A tier above current progress gets its first-time reward entry. Example: with
			// progress 2, tier 3 reads first[2], and tier 2 gets the normal rewards. A tier past
			// the first array's length gives null.
			if(campaignProgress<tier)
			{
				int index = tier-1;
				if(index>=0 && index<definition.rewards.first.Length)
				{
					return definition.rewards.first[index];
				}
			}else
			{
				return definition.rewards.normal;
			}
		}
		return null;
	}

}
