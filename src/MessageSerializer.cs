/*
 * Defines the client's outgoing request messages as objects that serialize to JSON. Each subclass
 * sets the command string and its payload fields in its constructor. Where a reply is awaited, it
 * also registers one or more server message instances through addExpectedResponse. A sender calls
 * serializeMessage to produce and cache the JSON, then checks an incoming reply's command with
 * expectedResponseFound; expectsResponse says whether any reply is awaited at all. Members marked
 * JsonIgnore hold send-side bookkeeping (cached text, repeat count, coroutine, start time, wait
 * overrides) and stay out of the JSON.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using JsonFx.Json;
using UnityEngine;
/// <summary>
/// Shared root of outgoing requests and expected-reply prototypes; command is the only member
/// compared when a reply is matched.
/// </summary>
[Serializable]
public class MessageBase
{
    public string command {get; set;}
}
/// <summary>
/// Adds a free-text message field to the bare command shape.
/// </summary>
[Serializable]
public class MessageHelper : MessageBase
{
    public string message { get; set; }
}
/// <summary>
/// Base for every outgoing request: it holds the expected-reply list and send bookkeeping, and
/// JsonIgnore keeps that state out of the written JSON.
/// </summary>
public class MessageSerializer : MessageBase
{
    /// <summary>
    /// Holds the last output of serializeMessage; because it is ignored, a second call does not
    /// nest the previous JSON inside the new one.
    /// </summary>
    [JsonIgnore]
    public string serializedMessage { get; set; }
    [JsonIgnore]
    private List<MessageBase> expectedResponses;
    [JsonIgnore]
    public int repeatCount;
    [JsonIgnore]
    public Coroutine sendCo;
    [JsonIgnore]
    public DateTime SendStartTime = DateTime.Now;
    [JsonIgnore]
    public float[] repeatWaitsOverreride;

    /// <summary>
    /// Writes this whole object with JsonFx's JsonWriter, caches the text and returns it. Each call
    /// serializes again, so payload changes made after construction appear in the new text.
    /// </summary>
    public string serializeMessage()
    {
        
        serializedMessage = JsonWriter.Serialize(this);
        return serializedMessage;
    }

    /// <summary>
    /// The base constructor runs before any subclass constructor body, so the list already exists
    /// when subclasses call addExpectedResponse.
    /// </summary>
    public MessageSerializer()
    {
        expectedResponses = new List<MessageBase>();
    }

    /// <summary>
    /// Appends without checking for duplicates, so the same command may be registered twice without
    /// harm to lookups.
    /// </summary>
    public void addExpectedResponse(MessageBase expectedResponse)
    {
        expectedResponses.Add(expectedResponse);
    }

    /// <summary>
    /// Linear search using ordinal string equality on command; an empty list gives false. A null
    /// responseCommand matches only an entry whose command is null.
    /// </summary>
    public bool expectedResponseFound(string responseCommand)
    {
        return expectedResponses.Find(c => c.command == responseCommand) != null;

    }

    /// <summary>
    /// False for messages whose constructor registers nothing, such as ClientMessageFinalizeGame,
    /// ClientMessageAddReward or ClientMessageRequestChangeQuest.
    /// </summary>
    public bool expectsResponse()
    {
        return expectedResponses.Count > 0;
    }

    /// <summary>
    /// Finalizer that logs the command when the garbage collector reclaims the instance, at a
    /// moment the runtime chooses.
    /// </summary>
    ~MessageSerializer()
    {
        Debug.Log("MessageSerializer.destructor - " + command);
    }
}
/// <summary>
/// Sends language and version under command checkServerStatus and registers the server-status reply
/// as the only expected answer.
/// </summary>
[Serializable]
public class ClientMessageCheckServerStatus : MessageSerializer
{
    string language;
    string version;

    public ClientMessageCheckServerStatus(string pLanguage, string pVersion)
    {
        command = "checkServerStatus";
        language = pLanguage;
        version = pVersion;
        addExpectedResponse(new ServerMessageServerStatusResponse());
    }
}

/// <summary>
/// Sends an external identity (identifier, platform, access token, device type, country) under
/// registerAccount. Both the registered and the registration-failed replies are registered, so
/// either one is a recognised answer.
/// </summary>
[Serializable]
public class ClientMessageRegisterAccount : MessageSerializer
{
    string uid;
    string platform;
    string externalAT;
    string deviceType;
    string country;

    public ClientMessageRegisterAccount(string pIdentifier, string pPlatform, string pAccessToken, string pDeviceType, string pCountry)
    {
        command = "registerAccount";
        uid = pIdentifier;
        platform = pPlatform;
        externalAT = pAccessToken;
        deviceType = pDeviceType;
        country = pCountry;
        addExpectedResponse(new ServerMessageAccountRegistered());
        addExpectedResponse(new ServerMessageAccountRegistrationFailed());
    }
}

/// <summary>
/// Sends the access token and version under registerPlayer. ClientMessageSelectAccount registers
/// the same two replies: player registered or registration failed.
/// </summary>
[Serializable]
public class ClientMessageRegisterPlayer : MessageSerializer
{
    string accesToken;
    string version;

    public ClientMessageRegisterPlayer(string pAccessToken, string pVersion)
    {
        command = "registerPlayer";
        accesToken = pAccessToken;
        version = pVersion;
        addExpectedResponse(new ServerMessagePlayerRegistered());
        addExpectedResponse(new ServerMessagePlayerRegistrationFailed());
    }
}
/// <summary>
/// Sends the access token and version under resumeConnection. The failure reply and the success
/// reply are both registered as answers.
/// </summary>
[Serializable]
public class ClientMessageResumeConnection : MessageSerializer
{
    string accesToken;
    string version;

    public ClientMessageResumeConnection(string pAccessToken, string pVersion)
    {
        command = "resumeConnection";
        accesToken = pAccessToken;
        version = pVersion;
        addExpectedResponse(new ServerMessageResumeConnectionFailed());
        addExpectedResponse(new ServerMessageResumeConnectionSuccess());
    }
}
/// <summary>
/// Same payload and expected replies as ClientMessageRegisterPlayer, plus mergeId taken from the
/// merge identifier argument; the command differs (selectAccount).
/// </summary>
[Serializable]
public class ClientMessageSelectAccount : MessageSerializer
{
    string accesToken;
    string version;
    string mergeId;

    public ClientMessageSelectAccount(string pAccessToken, string pVersion, string pMergeIdentifier)
    {
        command = "selectAccount";
        accesToken = pAccessToken;
        version = pVersion;
        mergeId = pMergeIdentifier;
        addExpectedResponse(new ServerMessagePlayerRegistered());
        addExpectedResponse(new ServerMessagePlayerRegistrationFailed());
    }
}
/// <summary>
/// Sends the language and offer platform under requestConfig; only the game-config reply is
/// registered.
/// </summary>
[Serializable]
public class ClientMessageRequestConfig : MessageSerializer
{
    string language;
    string offerPlatform;

    public ClientMessageRequestConfig(string pLanguage, string pOfferPlatform)
    {
        command = "requestConfig";
        language = pLanguage;
        offerPlatform = pOfferPlatform;
        addExpectedResponse(new ServerMessageGameConfig());
    }
}

/// <summary>
/// Command-only request with one expected reply; the next six classes follow the same pattern with
/// their own command and reply.
/// </summary>
[Serializable]
public class ClientMessageRequestSeasonTimeLeft : MessageSerializer
{
    public ClientMessageRequestSeasonTimeLeft()
    {
        command = "requestSeasonTimeLeft";
        addExpectedResponse(new ServerMessageSeasonTimeLeft());
    }
}

[Serializable]
public class ClientMessageRequestInventoryTiles : MessageSerializer
{
    public ClientMessageRequestInventoryTiles()
    {
        command = "requestInventoryTiles";
        addExpectedResponse(new ServerMessageInventoryTiles());
    }
}
[Serializable]
public class ClientMessageRequestTokenInventory : MessageSerializer
{
    public ClientMessageRequestTokenInventory()
    {
        command = "requestTokenInventory";
        addExpectedResponse(new ServerMessageTokenInventory());
    }
}

[Serializable]
public class ClientMessageRequestOnlineFriendCount : MessageSerializer
{
    public ClientMessageRequestOnlineFriendCount()
    {
        command = "requestOnlineFriendCount";
        addExpectedResponse(new ServerMessageOnlineFriendCount());
    }
}

[Serializable]
public class ClientMessageRequestCampaignDifficulties : MessageSerializer
{
    public ClientMessageRequestCampaignDifficulties()
    {
        command = "requestCampaignDifficulties";
        addExpectedResponse(new ServerMessageCampaignDifficulties());
    }
}

/// <summary>
/// The command string here is getCurrentSpecialOffer rather than a request-prefixed name; only this
/// string goes out.
/// </summary>
[Serializable]
public class ClientMessageRequestCurrentSpecialOffer : MessageSerializer
{
    public ClientMessageRequestCurrentSpecialOffer()
    {
        command = "getCurrentSpecialOffer";
        addExpectedResponse(new ServerMessageCurrentSpecialOffer());
    }
}

[Serializable]
public class ClientMessageRequestNickRules : MessageSerializer
{
    public ClientMessageRequestNickRules()
    {
        command = "requestNickRules";
        addExpectedResponse(new ServerMessageNickRules());
    }
}

/// <summary>
/// Empty base so ClientMessageBuyProduct can hold a receipt of any subclass type; it carries no
/// data itself.
/// </summary>
[Serializable]
public class IAPBaseReceipt
{
    public IAPBaseReceipt()
    { 
    }
}

/// <summary>
/// Stores the receipt text and its signature exactly as given; nothing here parses or checks them.
/// </summary>
[Serializable]
public class AndroidReceipt : IAPBaseReceipt
{
    string receipt;
    string signature;

    public AndroidReceipt(string pReceipt, string pSignature)
    {
        receipt = pReceipt;
        signature = pSignature;
    }
}

/// <summary>
/// Purchase request: product id, a purchase counter, and the unsigned amounts qual, coins,
/// abilityPoints, ctCom, ctUnc, ctRare and ctEpic. UInt32 rules out negative amounts at the type
/// level. Success and failure replies are both registered.
/// </summary>
[Serializable]
public class ClientMessageBuyProduct : MessageSerializer
{
    string productId;
    UInt32 buyCounter;
    UInt32 qual;
    UInt32 coins;
    UInt32 abilityPoints;
    UInt32 ctCom;
    UInt32 ctUnc;
    UInt32 ctRare;
    UInt32 ctEpic;
    /// <summary>
    /// Typed as the base class, so any IAPBaseReceipt subclass can be passed; the constructor
    /// accepts null without complaint.
    /// </summary>
    IAPBaseReceipt receipt;
    string receiptId;

    public ClientMessageBuyProduct(string pProductId,
        UInt32 pBuyCounter,
    UInt32 pQual,
    UInt32 pCoins,
    UInt32 pAbilityPoints,
    UInt32 pCom,
    UInt32 pUnc,
    UInt32 pRare,
    UInt32 pEpic,
    IAPBaseReceipt pReceipt,
    string pReceiptId)
    {
        command = "buyProduct";
        productId = pProductId;
        buyCounter = pBuyCounter;
        qual = pQual;
        coins = pCoins;
        abilityPoints = pAbilityPoints;
        ctCom = pCom;
        ctUnc = pUnc;
        ctRare = pRare;
        ctEpic = pEpic;
        receipt = pReceipt;
        receiptId = pReceiptId;
        addExpectedResponse(new ServerMessagePurchaseSuccessful());
        addExpectedResponse(new ServerMessagePurchaseFailed());
    }
}

/// <summary>
/// Sends a title and body under sendFeedback; the sent and failed replies are both registered.
/// </summary>
[Serializable]
public class ClientMessageSendFeedback : MessageSerializer
{
    string title;
    string text;

    public ClientMessageSendFeedback(string pTitle, string pText)
    {
        command = "sendFeedback";
        title = pTitle;
        text = pText;
        addExpectedResponse(new ServerMessageFeedbackSent());
        addExpectedResponse(new ServerMessageFeedbackFailed());
    }
}

/// <summary>
/// No reply is registered, so expectsResponse is false; the same holds for the two message-state
/// requests that follow.
/// </summary>
[Serializable]
public class ClientMessageRequestChangeQuest : MessageSerializer
{
    string questId;

    public ClientMessageRequestChangeQuest(string pId)
    {
        command = "changeQuest";
        questId = pId;
    }
}

[Serializable]
public class ClientMessageSetMessageRemoved : MessageSerializer
{
    string messageId;

    public ClientMessageSetMessageRemoved(string pId)
    {
        command = "setMessageRemoved";
        messageId = pId;
    }
}

[Serializable]
public class ClientMessageSetMessageShown : MessageSerializer
{
    string messageId;

    public ClientMessageSetMessageShown(string pId)
    {
        command = "setMessageShown";
        messageId = pId;
    }
}
/// <summary>
/// Uses command setPlayerAvatar like ClientMessageSetAvatar but registers no reply, whereas that
/// class expects the avatar-changed reply.
/// </summary>
[Serializable]
public class ClientMessageSetPlayerAvatar : MessageSerializer
{
    string avatar;
    public ClientMessageSetPlayerAvatar(string pAvatar)
    {
        command = "setPlayerAvatar";
        avatar = pAvatar;
    }
}

/// <summary>
/// Asks to reserve a nick; the reserved and rejected replies are both registered.
/// </summary>
[Serializable]
public class ClientMessageReservePlayerNick : MessageSerializer
{
    string nick;
    public ClientMessageReservePlayerNick(string pNick)
    {
        command = "reservePlayerNick";
        nick = pNick;
        addExpectedResponse(new ServerMessagePlayerNickReserved());
        addExpectedResponse(new ServerMessagePlayerNickRejected());
    }
}

/// <summary>
/// Builds the same request as ClientMessageSetNickname further down: same command, same field and
/// the same two expected replies.
/// </summary>
[Serializable]
public class ClientMessageSetPlayerNick : MessageSerializer
{
    string nick;
    public ClientMessageSetPlayerNick(string pNick)
    {
        command = "setPlayerNick";
        nick = pNick;
        addExpectedResponse(new ServerMessagePlayerNickChanged());
        addExpectedResponse(new ServerMessagePlayerNickChangeFailed());
    }
}

/// <summary>
/// Sends the deck id array as passed, without copying or validating it; the changed-ok and
/// changed-failed replies are both registered.
/// </summary>
[Serializable]
public class ClientMessageInventoryTilesChanged : MessageSerializer
{
    string[] deckIds;
    public ClientMessageInventoryTilesChanged(string[] pDeckIds)
    {
        command = "inventoryTilesChanged";
        deckIds = pDeckIds;
        addExpectedResponse(new ServerMessageInventoryTilesChangeOk());
        addExpectedResponse(new ServerMessageInventoryTilesChangeFailed());
    }
}

/// <summary>
/// Command-only request for rankings with the rankings reply registered.
/// </summary>
[Serializable]
public class ClientMessageRequestRankings : MessageSerializer
{
    public ClientMessageRequestRankings()
    {
        command = "requestRankings";
        addExpectedResponse(new ServerMessageRankings());
    }
}

/// <summary>
/// The command is sent exactly as written, lower-case l included.
/// </summary>
[Serializable]
public class ClientMessageRequestLastSeasonResults : MessageSerializer
{
    public ClientMessageRequestLastSeasonResults()
    {
        command = "requestlastSeasonResults";
        addExpectedResponse(new ServerMessageLastSeasonResults());
    }
}

[Serializable]
public class ClientMessageRequestAchievements : MessageSerializer
{
    public ClientMessageRequestAchievements()
    {
        command = "requestAchievements";
        addExpectedResponse(new ServerMessageAchievements());
    }
}

/// <summary>
/// Command startmatchMaking registers four replies: game data, player exit completed, matchmaking
/// failed and matchmaking ended. Any of them counts as an answer.
/// </summary>
[Serializable]
public class ClientMessageStartMatchmaking : MessageSerializer
{
    public ClientMessageStartMatchmaking()
    {
        command = "startmatchMaking";
        // Five-entry override, longer than the two-entry one set by ClientMessagePing.
        repeatWaitsOverreride = new float[5] { 3.0f, 5.0f, 10.0f, 10.0f, 20.0f };
        addExpectedResponse(new ServerMessageGameData());
        addExpectedResponse(new ServerMessagePlayerExitCompleted());
        addExpectedResponse(new ServerMessageMatchMakingFailed());
        addExpectedResponse(new ServerMessageMatchMakingEnded());
    }
}

/// <summary>
/// Sends endMatchMaking; the matchmaking-ended reply it registers is also one of the replies
/// expected by ClientMessageStartMatchmaking.
/// </summary>
[Serializable]
public class ClientMessageStopMatchmaking : MessageSerializer
{
    public ClientMessageStopMatchmaking()
    {
        command = "endMatchMaking";
        addExpectedResponse(new ServerMessageMatchMakingEnded());
        addExpectedResponse(new ServerMessageEndMatchMakingFailed());
    }
}

/// <summary>
/// Places a hand tile on a hex under command playTile; either updated game data or an illegal-move
/// reply is expected.
/// </summary>
[Serializable]
public class ClientMessagePlayUnit : MessageSerializer
{
    string gameTileId;
    string boardHexId;
    public ClientMessagePlayUnit(string pUnitId, string pBoardHexId)
    {
        command = "playTile";
        gameTileId = pUnitId;
        boardHexId = pBoardHexId;
        addExpectedResponse(new ServerMessageGameData());
        addExpectedResponse(new ServerMessageIllegalMove());
    }
}

/// <summary>
/// Identical in effect to ClientMessageSetPlayerNick: command setPlayerNick with the nick-changed
/// and nick-change-failed replies.
/// </summary>
[Serializable]
public class ClientMessageSetNickname : MessageSerializer
{
    string nick;
    public ClientMessageSetNickname(string pNickname)
    {
        command = "setPlayerNick";
        nick = pNickname;
        addExpectedResponse(new ServerMessagePlayerNickChanged());
        addExpectedResponse(new ServerMessagePlayerNickChangeFailed());
    }
}

/// <summary>
/// Same command as ClientMessageSetPlayerAvatar, but this one registers the avatar-changed reply.
/// </summary>
[Serializable]
public class ClientMessageSetAvatar : MessageSerializer
{
    string avatar;

    public ClientMessageSetAvatar(string pAvatarId)
    {
        command = "setPlayerAvatar";
        avatar = pAvatarId;
        addExpectedResponse(new ServerMessagePlayerAvatarChanged());

    }
}

/// <summary>
/// Sends forfeitGame and expects updated game data back.
/// </summary>
[Serializable]
public class ClientMessageForfeit : MessageSerializer
{
    public ClientMessageForfeit()
    {
        command = "forfeitGame";
        addExpectedResponse(new ServerMessageGameData());
    }
}

/// <summary>
/// Command requestTimeLeft; the time-left reply and its failure variant are both registered.
/// </summary>
[Serializable]
public class ClientMessageSynchMatchTime : MessageSerializer
{
    public ClientMessageSynchMatchTime()
    {
        command = "requestTimeLeft";
        addExpectedResponse(new ServerMessageTimeLeft());
        addExpectedResponse(new ServerMessageTimeLeftFailed());
    }
}

/// <summary>
/// Command-only request answered by the player-data reply.
/// </summary>
[Serializable]
public class ClientMessageRequestPlayerData : MessageSerializer
{
    public ClientMessageRequestPlayerData()
    {
        command = "requestPlayerData";
        addExpectedResponse(new ServerMessagePlayerData());
    }
}

/// <summary>
/// Carries no payload and registers no reply, so expectsResponse is false.
/// </summary>
[Serializable]
public class ClientMessageFinalizeGame : MessageSerializer
{
    public ClientMessageFinalizeGame()
    {
        command = "finalizeGame";
    }
}

/// <summary>
/// Sends a reward id with an unsigned level and a league string; the claimed and claim-failed
/// replies are both registered.
/// </summary>
[Serializable]
public class ClientMessageClaimReward : MessageSerializer
{
    string rewardId;
    UInt32 level;
    string league;

    public ClientMessageClaimReward(string pRewardId, UInt32 pLevel, string pLeague)
    {
        command = "claimReward";
        rewardId = pRewardId;
        level = pLevel;
        league = pLeague;
        addExpectedResponse(new ServerMessageRewardClaimed());
        addExpectedResponse(new ServerMessageRewardClaimFailed());
    }
}


/// <summary>
/// Sends one token id under the plural command claimDailyTokens; the claimed and claim-failed
/// replies are registered.
/// </summary>
[Serializable]
public class ClienClaimDailyToken : MessageSerializer
{
    string tokenId;

    public ClienClaimDailyToken(string pTokenId)
    {
        command = "claimDailyTokens";
        tokenId = pTokenId;
        addExpectedResponse(new ServerMessageDailyTokenClaimed());
        addExpectedResponse(new ServerMessageDailyTokensClaimFailed());
    }
}
/// <summary>
/// Same payload as ClientMessageClaimReward but under command addReward, with no expected reply.
/// </summary>
[Serializable]
public class ClientMessageAddReward : MessageSerializer
{
    string rewardId;
    UInt32 level;
    string league;

    public ClientMessageAddReward(string pRewardId, UInt32 pLevel, string pLeague)
    {
        command = "addReward";
        rewardId = pRewardId;
        level = pLevel;
        league = pLeague;
    }
}

/// <summary>
/// Reports an advert id under setAdvertShown; no reply is registered.
/// </summary>
[Serializable]
public class ClientMessageAdvertShown : MessageSerializer
{
    string advertId;

    public ClientMessageAdvertShown(string pAdvertId)
    {
        command = "setAdvertShown";
        advertId = pAdvertId;
    }
}

/// <summary>
/// Command-only request answered by the streak-info reply.
/// </summary>
[Serializable]
public class ClientMessageRequestStreakInfo : MessageSerializer
{
    public ClientMessageRequestStreakInfo()
    {
        command = "requestStreakInfo";
        addExpectedResponse(new ServerMessageStreakInfo());
    }
}

/// <summary>
/// Command requestPing with the ping reply registered and a two-entry repeat-wait override.
/// </summary>
[Serializable]
public class ClientMessagePing : MessageSerializer
{
    public ClientMessagePing()
    {
        command = "requestPing";
        addExpectedResponse(new ServerMessagePingResponse());
        repeatWaitsOverreride = new float[2] { 2.0f, 3.0f };
    }
}

/// <summary>
/// Reports an advert id under setAdvertRemoved; no reply is registered.
/// </summary>
[Serializable]
public class ClientMessageRemoveAdvert : MessageSerializer
{
    string advertId;

    public ClientMessageRemoveAdvert(string pAdvertId)
    {
        command = "setAdvertRemoved";
        advertId = pAdvertId;
    }
}

/// <summary>
/// pId holds the playerId argument as given; the profile-info reply is registered.
/// </summary>
[Serializable]
public class ClientMessageRequestProfileInfo : MessageSerializer
{
    string pId;
    public ClientMessageRequestProfileInfo(string playerId)
    {
        command = "requestProfileInfo";
        pId = playerId;
        addExpectedResponse(new ServerMessageProfileInfo());
    }
}
