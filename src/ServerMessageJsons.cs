/*
 * Defines the messages the server sends to the client: how each is built from JSON and announced
 * to listeners. Each constructor sets its command string. Each static createMessage deserializes
 * the raw text with the JsonFx JsonReader, may adjust or report the result, raises the class's
 * static onMessage event when a handler is attached, and returns the object typed as MessageBase.
 * Each failure or rejection message in this file, and resumeConnectionNeeded, passes command and
 * cause to Engine.Instance.platformInterface.Exception before any handler runs. The game
 * configuration message fills in reward types before its handlers see it, and the game-data
 * message can also be announced from an object already built.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// The only conditional report in this file: any status other than the exact string ok is reported
/// with the server's text before handlers run, and that includes a status absent from the JSON,
/// which stays null.
/// </summary>
[Serializable]
public class ServerMessageServerStatusResponse : MessageBase {

    public ServerMessageServerStatusResponse() {
        command = "serverStatusResponse";
    }

    /// <summary>
    /// Static, so one handler list is shared by every instance of this class and handlers stay
    /// attached until removed; each onMessage below works the same way.
    /// </summary>
    public static event OnMessage onMessage;

    public string status { get; set; }
    public string text { get; set; }
    public bool serverStatus {
        // Ordinal, case-sensitive comparison, so "OK" or "ok " count as not ok.
        get { return status == "ok";}
    }

    public delegate void OnMessage(ServerMessageServerStatusResponse message);

    public static MessageBase createMessage(string serializedMessage) {

        // JsonReader.Deserialize builds the object from the JSON text and fills its public
        // properties by name; properties with no matching key keep their defaults.
        ServerMessageServerStatusResponse message =
            JsonReader.Deserialize<ServerMessageServerStatusResponse>(serializedMessage);

        // Reporting comes before the event, so the problem is recorded even when no handler is
        // attached.
        if (!message.serverStatus) {
            Engine.Instance.platformInterface.Exception(message.command + ":" + message.text, false);
        }

        // Raising a null event throws, so the event is raised only when at least one handler has
        // subscribed; every createMessage below repeats this guard.
        if (onMessage != null) {
            onMessage(message);
        }
        // The return type is MessageBase, so a caller that needs status or text casts the value
        // back or reads it from the handler's typed argument.
        return message;
    }
}

[Serializable]
public class ServerMessageAccountRegistered : MessageBase {

    public ServerMessageAccountRegistered() {
        command = "accountRegistered";
    }

    public static event OnMessage onMessage;

    /// <summary>
    /// One flag per linked service plus the access token; a key missing from the JSON leaves its
    /// flag false or its string null.
    /// </summary>
    public bool iosglinked { get; set; }
    public bool isQuestAccount { get; set; }
    public bool seepialinked { get; set; }
    public bool facebooklinked { get; set; }
    public bool livelinked { get; set; }
    public string accesToken { get; set; }
    public bool googlelinked { get; set; }
    public bool kongregatelinked { get; set; }

    public delegate void OnMessage(ServerMessageAccountRegistered message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageAccountRegistered message =
            JsonReader.Deserialize<ServerMessageAccountRegistered>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageAccountRegistrationFailed : MessageBase {

    public ServerMessageAccountRegistrationFailed() {
        command = "accountRegistrationFailed";
    }

    public static event OnMessage onMessage;

    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageAccountRegistrationFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageAccountRegistrationFailed message =
            JsonReader.Deserialize<ServerMessageAccountRegistrationFailed>(serializedMessage);
        // Reported unconditionally as command, colon, cause; a null cause concatenates as an empty
        // string, giving for example "accountRegistrationFailed:".
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessagePlayerRegistered : MessageBase {

    public ServerMessagePlayerRegistered() {
        command = "playerRegistered";
    }

    public static event OnMessage onMessage;

    public bool nickChangeAllowed { get; set; }
    public bool firstGameLoginToday { get; set; }
    public string purchaseToken { get; set; }
    /// <summary>
    /// player and game are nested objects filled by the same reader, so their JSON shape follows
    /// the Player and GameData types.
    /// </summary>
    public Player player { get; set; }
    public GameData game { get; set; }

    public delegate void OnMessage(ServerMessagePlayerRegistered message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessagePlayerRegistered message =
            JsonReader.Deserialize<ServerMessagePlayerRegistered>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageResumeConnectionNeeded : MessageBase {

    public ServerMessageResumeConnectionNeeded() {
        command = "resumeConnectionNeeded";
    }

    public static event OnMessage onMessage;

    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageResumeConnectionNeeded message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageResumeConnectionNeeded message =
            JsonReader.Deserialize<ServerMessageResumeConnectionNeeded>(serializedMessage);

        // Reported before handlers run, in the same way as the failure messages, even though
        // nothing in the name marks it as a failure.
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessagePlayerRegistrationFailed : MessageBase {

    public ServerMessagePlayerRegistrationFailed() {
        command = "playerRegistrationFailed";
    }

    public static event OnMessage onMessage;

    public string cause { get; set; }
    /// <summary>
    /// The two version strings travel with the cause, but only the cause goes into the report text.
    /// </summary>
    public string minimumVersion { get; set; }
    public string clientVersion { get; set; }

    public delegate void OnMessage(ServerMessagePlayerRegistrationFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessagePlayerRegistrationFailed message =
            JsonReader.Deserialize<ServerMessagePlayerRegistrationFailed>(serializedMessage);

        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageResumeConnectionFailed : MessageBase {

    public ServerMessageResumeConnectionFailed() {
        command = "resumeConnectionFailed";
    }

    public static event OnMessage onMessage;

    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageResumeConnectionFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageResumeConnectionFailed message =
            JsonReader.Deserialize<ServerMessageResumeConnectionFailed>(serializedMessage);
        
        // Same report-then-raise order as the other failures, so a report is made even when
        // nothing is listening.
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageResumeConnectionSuccess : MessageBase {

    public ServerMessageResumeConnectionSuccess() {
        command = "resumeConnectionOk";
    }

    public static event OnMessage onMessage;

    /// <summary>
    /// Carries a cause field like the failure messages but is never reported; it only raises its
    /// event.
    /// </summary>
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageResumeConnectionSuccess message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageResumeConnectionSuccess message =
            JsonReader.Deserialize<ServerMessageResumeConnectionSuccess>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageDailyRewardsQuestUpdate : MessageBase {

    public ServerMessageDailyRewardsQuestUpdate() {
        command = "dailyRewards";
    }

    public static event OnMessage onMessage;

    /// <summary>
    /// The full dailyRewards state arrives together with changedQuestId and a rewards array, so one
    /// handler call receives both.
    /// </summary>
    public DailyRewards dailyRewards { get; set; }
    public string changedQuestId { get; set; }
    public Reward[] rewards { get; set; }

    public delegate void OnMessage(ServerMessageDailyRewardsQuestUpdate message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageDailyRewardsQuestUpdate message =
            JsonReader.Deserialize<ServerMessageDailyRewardsQuestUpdate>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageGameConfig : MessageBase {

    public ServerMessageGameConfig() {
        command = "gameConfig";
    }

    public static event OnMessage onMessage;

    /// <summary>
    /// Dictionaries here are filled from JSON objects, so their keys are the object's property
    /// names as strings.
    /// </summary>
    public Dictionary<string, AchievementConfig> achievements { get; set; }
    public TrainingInfo trainInfo { get; set; }
    public double beVersion { get; set; }
    public Dictionary<string, CampaignDefinition> campaignDefinitions { get; set; }
    public EventInfo currentEvent { get; set; }
    public MailMessage[] mail { get; set; }
    public CostsConfig costs { get; set; }
    public string latestTermsVersion { get; set; }
    public uint maxPlayerAiLevel { get; set; }
    public uint minSeasonGames { get; set; }
    /// <summary>
    /// Maps a string key to an unsigned score; a key absent from the JSON is simply absent from the
    /// dictionary.
    /// </summary>
    public Dictionary<string, uint> minStarScores { get; set; }
    public OffersConfig offers { get; set; }
    public UnitMaxValuesConfig unitMaxValues { get; set; }
    public UnlockPrequisities unlockPrequisities { get; set; }
    public uint upgradeSteps { get; set; }
    public TileDefinitions tileDefinitions { get; set; }

    public delegate void OnMessage(ServerMessageGameConfig message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageGameConfig message = JsonReader.Deserialize<ServerMessageGameConfig>(serializedMessage);
        // Reward types are filled in before the event is raised, so handlers and the returned
        // object both see them set.
        ProcessCampaignRewards(message);
        if (onMessage != null) {
            onMessage(message);
        }

        return message;
    }

    /// <summary>
    /// Walks every campaign definition and labels its rewards in place on the deserialized objects.
    /// A null dictionary or a campaign whose rewards are null is skipped. rewards.first is an array
    /// of reward arrays, each labeled on its own, while rewards.normal is a single array.
    /// </summary>
    private static void ProcessCampaignRewards(ServerMessageGameConfig message){
        if (message.campaignDefinitions != null)
        {
            foreach(KeyValuePair<string, CampaignDefinition> campaign in message.campaignDefinitions){
                CampaignRewards rewards = campaign.Value.rewards;

                if (rewards != null) {
                    // first can be null while normal is present, so it is checked here; a null
                    // normal is handled inside processCampaignReward.
                    if(rewards.first != null){
                        for (int i = 0; i < rewards.first.Length; ++i){
                            processCampaignReward(rewards.first[i]);
                        }
                    }

                    processCampaignReward(rewards.normal);
                }
            }
        }
    }

    /// <summary>
    /// Sets each reward's type from the first field that is set, checked in the order coins, qual,
    /// tile. For example, coins 0, qual 5 and tile "x" gives "qual", while coins 10 gives "coins"
    /// whatever the other fields hold. A reward with none of the three keeps the type the JSON gave
    /// it.
    /// </summary>
    private static void processCampaignReward(CampaignReward[] rewards){

        // A null array is returned from early, which is what lets a missing normal list or a null
        // entry of first pass through.
        if (rewards == null) {
            return;
        }

        for (int i = 0; i < rewards.Length; ++i) 
        {
            // Only a strictly positive count selects coins; zero falls through to the next check.
            if (rewards[i].coins > 0)
            {
                rewards[i].type = "coins";
            }
            else if (rewards[i].qual > 0)
            {
                rewards[i].type = "qual";
            }
            else if (!string.IsNullOrEmpty(rewards[i].tile))
            {
                rewards[i].type = "tile";
            }
        }
    }
}

[Serializable]
public class ServerMessageSeasonTimeLeft : MessageBase {

    public ServerMessageSeasonTimeLeft() {
        command = "seasonTimeLeft";
    }

    public static event OnMessage onMessage;

    /// <summary>
    /// Unsigned, so the seconds or units left are never negative once parsed; the unit is not
    /// stated in this message.
    /// </summary>
    public uint timeLeft { get; set; }

    public delegate void OnMessage(ServerMessageSeasonTimeLeft message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageSeasonTimeLeft message = JsonReader.Deserialize<ServerMessageSeasonTimeLeft>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageFeedbackSent : MessageBase {

    public ServerMessageFeedbackSent () {
        command = "messageFeedbackSent";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// Carries the mail list back in the same shape as the list in newMailMessages.
    /// </summary>
    public MailMessage[] mail { get; set; }

    public delegate void OnMessage (ServerMessageFeedbackSent message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageFeedbackSent message = JsonReader.Deserialize<ServerMessageFeedbackSent> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageFeedbackFailed : MessageBase {

    public ServerMessageFeedbackFailed () {
        command = "sendFeedbackFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage (ServerMessageFeedbackFailed message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageFeedbackFailed message = JsonReader.Deserialize<ServerMessageFeedbackFailed> (serializedMessage);
        // Reported as command, colon, cause before handlers, the same order as the other failures.
        Engine.Instance.platformInterface.Exception (message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage (message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageSetMessageRemovedFailed : MessageBase {

    public ServerMessageSetMessageRemovedFailed () {
        command = "setMessageRemovedFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage (ServerMessageSetMessageRemovedFailed message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageSetMessageRemovedFailed message = JsonReader.Deserialize<ServerMessageSetMessageRemovedFailed> (serializedMessage);
        // The report text is built from this message's own command string,
        // setMessageRemovedFailed, and its cause.
        Engine.Instance.platformInterface.Exception (message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage (message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageSetMessageShownFailed : MessageBase {

    public ServerMessageSetMessageShownFailed () {
        command = "setMessageShownFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage (ServerMessageSetMessageShownFailed message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageSetMessageShownFailed message = JsonReader.Deserialize<ServerMessageSetMessageShownFailed> (serializedMessage);
        // Same report-then-raise sequence as setMessageRemovedFailed, differing only in the
        // command string.
        Engine.Instance.platformInterface.Exception (message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage (message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageNewMailMessages : MessageBase {

    public ServerMessageNewMailMessages () {
        command = "newMailMessages";
    }

    public static event OnMessage onMessage;
    public MailMessage[] mail { get; set; }

    public delegate void OnMessage (ServerMessageNewMailMessages message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageNewMailMessages message = JsonReader.Deserialize<ServerMessageNewMailMessages> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageInventoryTiles : MessageBase {

    public ServerMessageInventoryTiles () {
        command = "inventoryTiles";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// collection maps a string key to each UnitTile; deck is a separate array of strings, a shape
    /// that inventoryTilesChangeOk also carries.
    /// </summary>
    public Dictionary<string, UnitTile> collection { get; set; }
    public string[] deck { get; set; }

    public delegate void OnMessage (ServerMessageInventoryTiles message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageInventoryTiles message = JsonReader.Deserialize<ServerMessageInventoryTiles> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageTokenInventory : MessageBase {

    public ServerMessageTokenInventory () {
        command = "tokenInventory";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// Tokens are keyed by string, in the same way as tile collections.
    /// </summary>
    public Dictionary<string, AbilityToken> tokenInventory { get; set; }

    public delegate void OnMessage (ServerMessageTokenInventory message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageTokenInventory message = JsonReader.Deserialize<ServerMessageTokenInventory> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageOnlineFriendCount : MessageBase {

    public ServerMessageOnlineFriendCount () {
        command = "onlineFriendCount";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// Unsigned count, so zero is the smallest value a handler can receive.
    /// </summary>
    public uint count { get; set; }

    public delegate void OnMessage (ServerMessageOnlineFriendCount message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageOnlineFriendCount message = JsonReader.Deserialize<ServerMessageOnlineFriendCount> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageCampaignDifficulties : MessageBase {

    public ServerMessageCampaignDifficulties () {
        command = "campaignDifficulties";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// Each key maps to an array of strings; a key absent from the JSON is absent from the
    /// dictionary, which is not the same as an empty array.
    /// </summary>
    public Dictionary<string, string[]> difficulties { get; set; }

    public delegate void OnMessage (ServerMessageCampaignDifficulties message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageCampaignDifficulties message = JsonReader.Deserialize<ServerMessageCampaignDifficulties> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

/// <summary>
/// Declares no properties of its own, so only what MessageBase defines is filled; handlers get it
/// mainly as a notification.
/// </summary>
[Serializable]
public class ServerMessageCurrentSpecialOffer : MessageBase {

    public ServerMessageCurrentSpecialOffer () {
        command = "currentSpecialOffer";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage (ServerMessageCurrentSpecialOffer message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageCurrentSpecialOffer message = JsonReader.Deserialize<ServerMessageCurrentSpecialOffer> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessagePurchaseSuccessful : MessageBase {

    public ServerMessagePurchaseSuccessful () {
        // The command string here starts with a capital P, unlike the other command strings in
        // this file.
        command = "PurchaseSuccessful";
    }

    public static event OnMessage onMessage;
    public uint buyCounter { get; set; }
    public SoftCurrency soft { get; set; }
    /// <summary>
    /// products holds a single Product object, not an array.
    /// </summary>
    public Product products { get; set; }
    public string productId { get; set; }
    public uint qualLeft { get; set; }
    public string productType { get; set; }

    public delegate void OnMessage (ServerMessagePurchaseSuccessful message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessagePurchaseSuccessful message = JsonReader.Deserialize<ServerMessagePurchaseSuccessful> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessagePurchaseFailed : MessageBase {

    public ServerMessagePurchaseFailed () {
        command = "purchaseFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage (ServerMessagePurchaseFailed message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessagePurchaseFailed message = JsonReader.Deserialize<ServerMessagePurchaseFailed> (serializedMessage);
        // Reported before handlers, so a failed purchase is recorded even when no screen is
        // listening.
        Engine.Instance.platformInterface.Exception (message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage (message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessagePlayerAvatarChanged : MessageBase {

    public ServerMessagePlayerAvatarChanged () {
        command = "playerAvatarChanged";
    }

    public static event OnMessage onMessage;
    public string avatar { get; set; }

    public delegate void OnMessage (ServerMessagePlayerAvatarChanged message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessagePlayerAvatarChanged message = JsonReader.Deserialize<ServerMessagePlayerAvatarChanged> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageNickRules : MessageBase {

    public ServerMessageNickRules () {
        command = "nickRules";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// The length bounds and allowed characters are carried as data only; no nickname is checked in
    /// this class.
    /// </summary>
    public uint minimumLength { get; set; }
    public uint maximumLength { get; set; }
    public string allowedCharacters { get; set; }

    public delegate void OnMessage (ServerMessageNickRules message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageNickRules message = JsonReader.Deserialize<ServerMessageNickRules> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessagePlayerNickReserved : MessageBase {

    public ServerMessagePlayerNickReserved () {
        command = "playerNickReserved";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// Carries the reserved nick; the rejected and change-failed messages carry a cause instead of,
    /// or alongside, a nick.
    /// </summary>
    public string nick { get; set; }

    public delegate void OnMessage (ServerMessagePlayerNickReserved message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessagePlayerNickReserved message = JsonReader.Deserialize<ServerMessagePlayerNickReserved> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessagePlayerNickRejected : MessageBase {

    public ServerMessagePlayerNickRejected () {
        command = "playerNickRejected";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage (ServerMessagePlayerNickRejected message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessagePlayerNickRejected message = JsonReader.Deserialize<ServerMessagePlayerNickRejected> (serializedMessage);
        // A rejection is reported like a failure, using the cause only.
        Engine.Instance.platformInterface.Exception (message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage (message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessagePlayerNickChanged : MessageBase {

    public ServerMessagePlayerNickChanged () {
        command = "playerNickChanged";
    }

    public static event OnMessage onMessage;
    public string nick { get; set; }

    public delegate void OnMessage (ServerMessagePlayerNickChanged message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessagePlayerNickChanged message = JsonReader.Deserialize<ServerMessagePlayerNickChanged> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessagePlayerNickChangeFailed : MessageBase {

    public ServerMessagePlayerNickChangeFailed () {
        command = "nickChangeFailed";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// Carries the attempted nick together with the cause, but only the cause enters the report
    /// text.
    /// </summary>
    public string nick { get; set; }
    public string cause { get; set; }

    public delegate void OnMessage (ServerMessagePlayerNickChangeFailed message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessagePlayerNickChangeFailed message = JsonReader.Deserialize<ServerMessagePlayerNickChangeFailed> (serializedMessage);
        Engine.Instance.platformInterface.Exception (message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage (message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageInventoryTilesChangeOk : MessageBase {

    public ServerMessageInventoryTilesChangeOk () {
        command = "inventoryTilesChangeOk";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// On success only the deck is sent back, not the tile collection.
    /// </summary>
    public string[] deck { get; set; }

    public delegate void OnMessage (ServerMessageInventoryTilesChangeOk message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageInventoryTilesChangeOk message = JsonReader.Deserialize<ServerMessageInventoryTilesChangeOk> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageInventoryTilesChangeFailed : MessageBase {

    public ServerMessageInventoryTilesChangeFailed () {
        command = "inventoryTilesChangeFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }
    /// <summary>
    /// The only failure here that also carries data besides the cause, a deck array.
    /// </summary>
    public string[] deck { get; set; }

    public delegate void OnMessage (ServerMessageInventoryTilesChangeFailed message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageInventoryTilesChangeFailed message = JsonReader.Deserialize<ServerMessageInventoryTilesChangeFailed> (serializedMessage);
        Engine.Instance.platformInterface.Exception (message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage (message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageRankings : MessageBase {

    public ServerMessageRankings () {
        command = "rankings";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// Shares the RankingsItem[] topPlayers shape with lastSeasonResults, so one handler type can
    /// display either list.
    /// </summary>
    public RankingsItem[] topPlayers { get; set; }

    public delegate void OnMessage (ServerMessageRankings message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageRankings message = JsonReader.Deserialize<ServerMessageRankings> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageLastSeasonResults : MessageBase {

    public ServerMessageLastSeasonResults () {
        command = "lastSeasonResults";
    }

    public static event OnMessage onMessage;
    public RankingsItem[] topPlayers { get; set; }

    public delegate void OnMessage (ServerMessageLastSeasonResults message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageLastSeasonResults message = JsonReader.Deserialize<ServerMessageLastSeasonResults> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageAchievements : MessageBase {

    public ServerMessageAchievements () {
        command = "achievements";
    }

    public static event OnMessage onMessage;
    public Dictionary<string, Achievement> achievements { get; set; }

    public delegate void OnMessage (ServerMessageAchievements message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageAchievements message = JsonReader.Deserialize<ServerMessageAchievements> (serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }
}

[Serializable]
public class ServerMessageGameData : MessageBase {

    public ServerMessageGameData () {
        command = "gameData";
    }

    public static event OnMessage onMessage;

    /// <summary>
    /// The whole game state arrives as one nested GameData object, the same type as the game field
    /// of playerRegistered.
    /// </summary>
    public GameData game { get; set; }

    public delegate void OnMessage (ServerMessageGameData message);

    public static MessageBase createMessage (string serializedMessage) {

        ServerMessageGameData message = JsonReader.Deserialize<ServerMessageGameData>(serializedMessage);
        if (onMessage != null) {
            onMessage (message);
        }

        return message;
    }

    /// <summary>
    /// Overload for a message already in hand: no deserialization, it only raises the event, so a
    /// GameData message built elsewhere reaches the same handlers. A string argument selects the
    /// other overload.
    /// </summary>
    public static MessageBase createMessage (ServerMessageGameData message) {
        if (onMessage != null) {
            onMessage (message);
        }
        return message;
    }
}
