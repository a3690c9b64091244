/*
 * Holds the current player's state on the client and keeps it in step with server messages. Awake
 * loads the cached player from disk, and Start subscribes handlers to static server message
 * events. Every full player update goes through setPlayer, which recomputes league info and reward
 * tier, sorts rewards into category lists and saves the player to disk. Partial messages patch
 * currency, quals, rankings, achievements or daily rewards in place. Most handlers then raise
 * onPlayerDataUpdated, so the UI reads the new values from the properties.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// League standing derived from the config's current event and the player's ranking, filled in by
/// getCurrentLeagueRankInformation and getRewardTier.
/// </summary>
public class OngoingLeagueEventInfo{
	public int leagueLevel {get;set;}
	public int eventLeagueMaxScore {get;set;}
	public int eventLeagueMinScore {get;set;}
	public int leagueMaxLevel {get;set;}
	public int rewardTier {get;set;}
	public BoostedUnit[] boostedUnits {get;set;}
	public string name {get;set;}
}

public class PlayerController : MonoBehaviour {
	///////////////////////////////////////////////////////////////////////////////
	// Events
	///////////////////////////////////////////////////////////////////////////////
	
	public delegate void OnPlayerDataUpdated();
	public event OnPlayerDataUpdated onPlayerDataUpdated;
	
	public delegate void OnRewardClaimed (ServerMessageRewardClaimed msg);
	public event OnRewardClaimed onRewardClaimed;
	
	public delegate void OnRewardClaimFailed (string cause);
	public event OnRewardClaimFailed onRewardClaimFailed;

	public delegate void OnTokenClaimed(ServerMessageDailyTokenClaimed msg);
	public event OnTokenClaimed onTokenClaimed;

	public delegate void OnTokenClaimFailed(string cause);
	public event OnTokenClaimFailed onTokenClaimFailed;
	
	private ServerMessagePlayerRegistered mPlayer;
	
	private ConnectionManager connection;
	
	public List<Reward> pvpEventRewards;
	/// <summary>
	/// Lists of the current rewards sorted by kind; handleReward clears and refills all six on each
	/// call.
	/// </summary>
	public List<Reward> achievementsRewards;
	public List<Reward> questRewards;
	public List<Reward> tasksRewards;
	public List<Reward> campaignRewards;
	public List<Reward> otherRewards;
	
	public Player player{get{
		// Null both before any player is set and when the registration message carries no player;
		// the properties below return zero, empty or default values in that case.
		return mPlayer == null ? null : mPlayer.player;}}
	
	public OngoingLeagueEventInfo ongoingEvent{get; private set;}
	
	public uint level{get{
		Player p = player;
		return (p == null) ? 0 : p.progress.level;
	}}
	
	public Progress playerProgress{get {
		Player p = player;
		return (p == null) ? null : p.progress;
	}}
	
	public uint coins{get{
		Player p = player;
		return (p == null || p.soft == null) ? 0 : p.soft.coins;
	}}

	public uint quals{get{
		Player p = player;
		return (p == null) ? 0 : p.qual;
	}}
	
	

	public ChestTokens chestTokens {get{
		Player p = player;
		// With no player or no soft currency data, a new zeroed ChestTokens is returned on each
		// call rather than null.
		return (p == null || p.soft == null) ? new ChestTokens{
				ctCom = 0,
				ctUnc = 0,
				ctRare = 0,
				ctEpic = 0} :
			p.soft.chestTokens;
	}}
	
	public DailyRewardDailyTokens dailyTokens {get {
			Player p = player;
			return (p == null || p.dailyRewards.dailyTokens == null) ?
				null : p.dailyRewards.dailyTokens;
	}}

	/// <summary>
	/// Counts the daily tokens whose timer has run out, so the result is 0, 1 or 2.
	/// </summary>
	public int tokenClaimCount {get {
			Player p = player;
		int ret = 0;
		if(p != null && p.dailyRewards.dailyTokens != null) {
			if (p.dailyRewards.dailyTokens.slow.timeLeft <= 0) ret++;
			if (p.dailyRewards.dailyTokens.fast.timeLeft <= 0) ret++;
        }
		return ret;
	}}

	public uint abilityPoints{get{
		Player p = player;
		return (p == null || p.soft == null) ? 0 : p.soft.abilityPoints;
	}}

	public uint buyCounter {
		get {
			return mPlayer == null ? 0 : mPlayer.player.buyCounter;
		}

		// Only purchaseSuccess assigns this; the value is dropped while no registration message is
		// held.
		private set {
			if(mPlayer != null)
				mPlayer.player.buyCounter = value;
		}
	}
	
	public string nick {get{return player == null ? "" : mPlayer.player.nick;}}
	
	public bool nickChangeAllowed{
		get { return mPlayer == null ? false : mPlayer.nickChangeAllowed; }
		// Any assignment clears the flag; the assigned value is not used.
		set { mPlayer.nickChangeAllowed = false; }
	}
	
	public string avatar{get{return player == null ? "" : mPlayer.player.avatar;}}
	
	public bool isFirstLaunch {
		get {
            Player p = player;
            // Counts as a first launch when no player or soft currency is known yet, or when the
            // ranking shows zero games played.
            return (p == null || p.soft == null) ?
				true : (p.ranking.games == 0);
        }
	}
	
	public void Awake() {
		pvpEventRewards = new List<Reward>();
		achievementsRewards = new List<Reward>();
		questRewards = new List<Reward>();
		tasksRewards = new List<Reward>();
		campaignRewards = new List<Reward>();
		otherRewards = new List<Reward>();
		
		// A placeholder registration message, so the properties work before the server registers
		// the player.
		mPlayer = new ServerMessagePlayerRegistered();
		mPlayer.nickChangeAllowed = false;
		mPlayer.firstGameLoginToday = false;
		
		// Loads the cached player from the previous session; setPlayer reaches Engine.Instance, so
		// the engine must exist by now whenever a cached player is found.
		setPlayer(OfflineDataController.loadPlayer());
	}
	
	private void Start() {
		ServerMessagePlayerRegistered.onMessage += OnPlayerRegistered;
		ServerMessageNewRewards.onMessage += newRewards;
		ServerMessagePlayerData.onMessage += onPlayerDataReceived;
		ServerMessageRankings.onMessage += onRankingsReceived;
		ServerMessageRewardClaimed.onMessage += rewardClaimed;
		ServerMessageRewardClaimFailed.onMessage += rewardClaimFail;	
		ServerMessageDailyTokenClaimed.onMessage += tokenClaimed;
		ServerMessageDailyTokensClaimFailed.onMessage += tokenClaimFail;	
		ServerMessagePurchaseSuccessful.onMessage += purchaseSuccess;
		ServerMessageUnitTrained.onMessage += unitTrainSuccess;	
		ServerMessageGameFinalized.onMessage += gameFinalized;
		ServerMessagePlayerAvatarChanged.onMessage += avatarUpdated;
		ServerMessageAchievements.onMessage += updateAchievements;
		// Unit trained messages have two handlers: unitTrainSuccess updates soft currency and
		// onUnitTrained updates progress.
		ServerMessageUnitTrained.onMessage += onUnitTrained;
		// connection is set only here, so claimReward and claimTokens do nothing before Start has
		// run.
		connection = Engine.Instance.connection;
	}

	private void Update() {
	}
	
	private void OnDestroy() {
		// Removes every handler added in Start, so the static events keep no reference to a
		// destroyed controller.
		ServerMessagePlayerRegistered.onMessage -= OnPlayerRegistered;
		ServerMessageNewRewards.onMessage -= newRewards;
		ServerMessagePlayerData.onMessage -= onPlayerDataReceived;
		ServerMessageRankings.onMessage -= onRankingsReceived;
		ServerMessageRewardClaimed.onMessage -= rewardClaimed;
		ServerMessageRewardClaimFailed.onMessage -= rewardClaimFail;	
		ServerMessageDailyTokenClaimed.onMessage -= tokenClaimed;
		ServerMessageDailyTokensClaimFailed.onMessage -= tokenClaimFail;
		ServerMessagePurchaseSuccessful.onMessage -= purchaseSuccess;
		ServerMessageUnitTrained.onMessage -= unitTrainSuccess;
		ServerMessageGameFinalized.onMessage -= gameFinalized;
		ServerMessageUnitTrained.onMessage -= onUnitTrained;
		ServerMessageAchievements.onMessage -= updateAchievements;
		ServerMessagePlayerAvatarChanged.onMessage -= avatarUpdated;
	}
	
	private bool isAchievementId(string id) {
		ServerMessageGameConfig cfg = Engine.Instance.connection.config;
		// True only when the config has an achievements map that contains the id.
		return cfg.achievements != null ? cfg.achievements.ContainsKey(id) : false;
	}

	// Returns type for given reward id
	private string getRewardType(string id) {
		// Null, the empty string, a missing config and an unknown id all return null, which
		// handleReward files under otherRewards.
		if (String.IsNullOrEmpty (id)) {
			return null;
		}

		ServerMessageGameConfig cfg = Engine.Instance.connection.config;
		if (cfg != null && cfg.achievements != null) {
			AchievementConfig achievementConfig;
			if (cfg.achievements.TryGetValue (id, out achievementConfig)) {
				return achievementConfig.type;
			}
		}
		
		return null;
	}

	private void handleReward(Reward[] rewards) {
		pvpEventRewards.Clear();
		achievementsRewards.Clear();
		questRewards.Clear();
		tasksRewards.Clear();
		campaignRewards.Clear();
		otherRewards.Clear();
		
		if(rewards != null) {
			for(int i = 0; i < rewards.Length; i++) {
				Reward r = rewards[i];
				Debug.Log("-------------Reward id:" + r.rewardId + " Lvl:" + r.level + " league:" + r.league);
				// A reward that names a league is a PvP event reward whatever its id; only the
				// others are sorted by their achievement config type.
				if(!String.IsNullOrEmpty(r.league)) {
					pvpEventRewards.Add(r);
				}
				else {
					string rewardType = getRewardType(r.rewardId);
					// Type "real" goes to achievementsRewards; "task", "quest" and "campaign" go
					// to their own lists, and any other or missing type goes to otherRewards.
					if (rewardType == "real") {
						achievementsRewards.Add(r);
					} else if (rewardType == "task") {
						tasksRewards.Add(r);
					} else if (rewardType == "quest") {
						questRewards.Add(r);
					} else if (rewardType == "campaign") {
						campaignRewards.Add (r);
					} else {
						otherRewards.Add(r);
					}
				}
			}
		}
	}
	
	public void claimReward(Reward reward) {
		if(connection != null) {
			connection.claimReward(reward.rewardId, reward.level, reward.league);
		}
	}

	public void claimTokens(string tokenId) {
		if (connection != null) {
			connection.claimDailyToken(tokenId);
		}
	}
	
	private void updateAchievements(ServerMessageAchievements msg) {
		updateAchievements(msg.achievements);
	}
	
	private void updateAchievements(Dictionary<string, Achievement> achievements) {
		if(player != null && achievements != null) {
			if(player.achievements == null) {
				// With no achievements yet, the received map is used as it stands; otherwise
				// entries are merged by key, so achievements missing from the message are kept.
				player.achievements = achievements;
			}
			else {
				foreach(KeyValuePair<string, Achievement> kvp in achievements)
					player.achievements[kvp.Key] = kvp.Value;
			}
		}
	}
	
	private void updateDailyRewards(DailyRewards rewards) {
		if(player != null && rewards != null) {
			player.dailyRewards = rewards;
		}
	}

	// Event handlers

	private void OnPlayerRegistered(ServerMessagePlayerRegistered msg) {
		// The whole registration message replaces the placeholder from Awake, so nickChangeAllowed
		// and the other message fields come from the server.
		mPlayer = msg;
		setPlayer(msg.player);
		fireOnPlayerDataUpdate();
	}
	
	private void onPlayerDataReceived(ServerMessagePlayerData msg) {
		setPlayer(msg.player);
		fireOnPlayerDataUpdate();
	}
	
	private void setPlayer(Player p) {
		if(p != null) {
			// Loaded or received players may lack a ranking; the league and tier code below reads
			// it without a null check.
			if(p.ranking == null) {
				p.ranking = new Ranking();
			}
			
			mPlayer.player = p;
			// League info must come before getRewardTier, which reads the leagueLevel and
			// leagueMaxLevel set here.
			getCurrentLeagueRankInformation();
			getRewardTier();
			handleReward(p.rewards);
			Engine.Instance.platformInterface.setGroup(mPlayer.player.group);
			// Each accepted player is written to disk so the next Awake can start from it.
			OfflineDataController.savePlayer(p);
		}
	}
	
	public void updateRanking(Ranking ranking) {
		if(player != null && ranking != null) {
			player.ranking = ranking;
			getCurrentLeagueRankInformation();
			getRewardTier();
			fireOnPlayerDataUpdate();
		}
	}
	
	public void updateDailyRewards(ServerMessageDailyRewardsQuestUpdate msg) {
		if(player != null) {
			// A null list keeps the current reward lists, unlike newRewards, where handleReward
			// empties them.
			if(msg.rewards != null) {
				handleReward(msg.rewards);
			}
			
			fireOnPlayerDataUpdate();
		}
	}

	private void newRewards(ServerMessageNewRewards msg) {
		Debug.Log("<color=green>Player received new rewards</color>");
		handleReward(msg.rewards);
		fireOnPlayerDataUpdate();
	}
	
	private void rewardClaimed(ServerMessageRewardClaimed msg) {
		// State is updated before the events fire, so listeners of both events read the new
		// values.
		setSoft (msg.soft);
		setQuals (msg.qualLeft);
		handleReward(msg.rewards);
		fireOnPlayerDataUpdate();
		fireOnRewardClaimed(msg);
	}
	
	private void rewardClaimFail(ServerMessageRewardClaimFailed msg) {
		fireOnRewardClaimFailed(msg.cause);
	}

	private void tokenClaimed(ServerMessageDailyTokenClaimed msg) {
		MonoBehaviour.print ("<color=red>[DEBUG] ServerMessageDailyTokenClaimed " + msg + "</color>");
		setSoft(msg.soft);
		updateDailyRewards(msg.dailyRewards);
		fireOnPlayerDataUpdate();
		fireOnTokenClaimed(msg);
	}

	private void tokenClaimFail(ServerMessageDailyTokensClaimFailed msg) {
		fireOnTokenClaimFailed(msg.cause);
	}

	private void purchaseSuccess(ServerMessagePurchaseSuccessful msg) {
		setSoft (msg.soft);
		setQuals (msg.qualLeft);
		buyCounter = msg.buyCounter;
		fireOnPlayerDataUpdate();
	}

	private void unitTrainSuccess(ServerMessageUnitTrained msg){
		setSoft (msg.soft);
		fireOnPlayerDataUpdate();
	}

	private void gameFinalized(ServerMessageGameFinalized msg){
		setSoft (msg.soft);
		setQuals (msg.qualLeft);
		fireOnPlayerDataUpdate();
	}

	private void avatarUpdated(ServerMessagePlayerAvatarChanged msg){
		Player p = player;
		if(p != null) {
			p.avatar = msg.avatar;
		}

		fireOnPlayerDataUpdate();
	}
	
	// Internal player state logic
	
	private void setSoft(SoftCurrency currencies) {
		Player p = player;
		if(p != null) {
			p.soft = currencies;
		}
	}

	private void setQuals(uint quals) {
		Player p = player;
		if(p != null) {
			p.qual = quals;
		}
	}

	private void onRankingsReceived(ServerMessageRankings message){
		if(message.topPlayers != null){
			// The rank is the 1-based position in the top list: index 0 gives rank 1. If the
			// player is not listed, the rank stays unchanged, and the tier is only recomputed on
			// the next setPlayer or updateRanking.
			for (uint i = 0; i < message.topPlayers.Length; i++) {
				if (message.topPlayers [i].pId == player.pId) {
					player.ranking.currentRank = 1 + i;
				}
			}
		}
	}

	private void onUnitTrained(ServerMessageUnitTrained message){
		if(message.progress != null){
			Player p = player;
			if(p != null) {
				p.progress = message.progress;
			}
		}
	}

	private void getCurrentLeagueRankInformation(){
		Player p = player;
		
		if(p == null)
			return;
		// With no config or no current event, ongoingEvent keeps its previous values, or stays
		// null if it was never set.
		if(Engine.Instance.connection.config == null)
			return;
		if(Engine.Instance.connection.config.currentEvent == null)
			return;
			
		if(ongoingEvent == null)
			ongoingEvent = new OngoingLeagueEventInfo();
		
		OngoingLeagueEventInfo leagueInfo = ongoingEvent;
		
		EventInfo eventInfo = Engine.Instance.connection.config.currentEvent;
		leagueInfo.boostedUnits = eventInfo.boostedUnits;
		leagueInfo.name = eventInfo.texts.title;
		int[] leagues = eventInfo.eventLeagues;
		// A ranking league of 0 is treated as the last entry of eventLeagues; a league n above 0
		// becomes index n - 1.
		int leagueLevel = leagues.Length - 1;
		
		Debug.Log("eventLeagues.Length:" + leagues.Length + " ranking.league:" + p.ranking.league);
		
		if(p.ranking.league > 0)
			leagueLevel = (int)p.ranking.league - 1;
				
		// Uses the entry one index lower, clamped to the array, as the upper score. With
		// eventLeagues {1000, 500, 0} and league 2, the index is 1, the max score is 1000, the min
		// score is 500 and leagueLevel is 2. With league 1, both scores are 1000.
		int minScore = leagues[Mathf.Clamp(leagueLevel-1, 0, leagues.Length -1)];

        leagueInfo.leagueLevel = leagueLevel+1;
		// Fixed at 1, so getRewardTier only computes ranked tiers for league 1.
		leagueInfo.leagueMaxLevel = 1;
		
		leagueInfo.eventLeagueMaxScore = minScore;
			
		// A league beyond the array gives a min score of 0, while the clamp above still gives the
		// last entry as the max score.
		if(leagueLevel >= leagues.Length) {
			leagueInfo.eventLeagueMinScore = 0;
		} else {
			leagueInfo.eventLeagueMinScore = leagues[leagueLevel];
		}
    }

	private void getRewardTier() {
		OngoingLeagueEventInfo leagueInfo = ongoingEvent;
		if(leagueInfo == null)
			return;
		int leagueLevel = leagueInfo.leagueLevel;
		int leagueMaxLevel = leagueInfo.leagueMaxLevel;
		int currentRank = (int)player.ranking.currentRank;
		int currentEventTier = 0;
		if (leagueLevel == leagueMaxLevel) {
			// In the top league, ranks above 20 get tier 4. Lower ranks are matched against
			// topRewardAwardees, whose entries are the number of ranks in each tier.
			if (currentRank > 20) {
				currentEventTier = 4;
			} else {
				int minRank = 1;
				int[] tiers = Engine.Instance.connection.config.currentEvent.topRewardAwardees;
				
				// With tiers {1, 2, 7}: rank 1 is below 1 + 1, so tier 0; rank 3 is below 2 + 2,
				// so tier 1; rank 4 reaches minRank 4 and is below 4 + 7, so tier 2. A rank past
				// every bucket leaves the tier at 0.
				for (int i = 1; i < (tiers.Length + 1); i++) {
					if (currentRank < minRank + tiers [i - 1]) {
						currentEventTier = i - 1;
						break;
					}
					minRank += tiers [i - 1];
				}
			}
		} else {
			currentEventTier = 0;
		}
		leagueInfo.rewardTier = currentEventTier;
	}

	// Event firing 
	
	private void fireOnPlayerDataUpdate() {
		// Events with no subscribers are null, so each fire method checks before invoking.
		if(onPlayerDataUpdated != null) {
			onPlayerDataUpdated();
		}
	}
	
	private void fireOnRewardClaimed(ServerMessageRewardClaimed msg) {
		print (msg);
		if(onRewardClaimed != null) {
			onRewardClaimed(msg);
		}
	}
	
	private void fireOnRewardClaimFailed(string cause) {
		if(onRewardClaimFailed != null) {
			onRewardClaimFailed(cause);
		}
	}

	private void fireOnTokenClaimed(ServerMessageDailyTokenClaimed msg) {
		if(onTokenClaimed != null) {
			onTokenClaimed(msg);
		}
	}

	private void fireOnTokenClaimFailed(string cause) {
		if(onTokenClaimFailed != null) {
			onTokenClaimFailed(cause);
		}
	}
}
