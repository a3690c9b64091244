/*
 * Each class here stands for one server command: its constructor fixes the command string, its
 * properties name the JSON fields it keeps, and its static createMessage turns a raw JSON string
 * into the typed object with JsonFx, passes it to that class's static onMessage handlers and
 * returns it as a MessageBase. Because every factory has the same shape (string in, MessageBase
 * out), one delegate type can hold any of them. Failure types with a cause first report
 * "command:cause" through Engine.Instance.platformInterface.Exception and only then notify.
 * Handlers attach to a type, not to an object, so a handler stays subscribed until it removes
 * itself.
 */
using System;
using JsonFx.Json;

/// <summary>
/// Declares no fields of its own, so handlers get only what MessageBase holds.
/// </summary>
[Serializable]
public class ServerMessageAskForRating : MessageBase {

    public ServerMessageAskForRating() {
        // The same string that the server sends as this command; a message built with new carries
        // it without any JSON.
        command = "askForRating";
    }

    /// <summary>
    /// Static, so every handler sees every message of this type and stays referenced until it
    /// unsubscribes; ShopController shows the pattern with += in Start and -= in OnDestroy.
    /// </summary>
    public static event OnMessage onMessage;

    /// <summary>
    /// Typed on the concrete class, so handlers read fields such as cause or soft without a cast.
    /// </summary>
    public delegate void OnMessage(ServerMessageAskForRating message);

    /// <summary>
    /// Parses, notifies, then returns: handlers run synchronously before the return, so by the time
    /// the caller holds the message every current handler has already seen it, and an exception
    /// from JsonReader or a handler leaves with nothing returned.
    /// </summary>
    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageAskForRating message = JsonReader.Deserialize<ServerMessageAskForRating>(serializedMessage);
        // An event with no subscribers is null and invoking it would throw a
        // NullReferenceException, so without handlers the message is only parsed and returned.
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageAutoplayDisabled : MessageBase {

    public ServerMessageAutoplayDisabled() {
        // Disabled and enabled are separate types, each with its own static event, so code that
        // tracks both states subscribes to both.
        command = "autoplayDisabled";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageAutoplayDisabled message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageAutoplayDisabled message = JsonReader.Deserialize<ServerMessageAutoplayDisabled>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageAutoplayEnabled : MessageBase {

    public ServerMessageAutoplayEnabled() {
        command = "autoplayEnabled";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageAutoplayEnabled message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageAutoplayEnabled message = JsonReader.Deserialize<ServerMessageAutoplayEnabled>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageCampaignMatchCancelled : MessageBase {

    public ServerMessageCampaignMatchCancelled() {
        // The command is playCampaignCancelled although the class is named for a campaign match;
        // the string, not the class name, is what has to match the server.
        command = "playCampaignCancelled";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageCampaignMatchCancelled message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageCampaignMatchCancelled message = JsonReader.Deserialize<ServerMessageCampaignMatchCancelled>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageDailyTokenClaimed : MessageBase {

    public ServerMessageDailyTokenClaimed() {
        // Plural in the command (dailyTokensClaimed) while the class name is singular.
        command = "dailyTokensClaimed";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// soft and dailyRewards use the same types as Player.soft and Player.dailyRewards, so a
    /// handler can put them straight onto the account; either stays null when the JSON omits it.
    /// </summary>
    public SoftCurrency soft { get; set; }
    public DailyRewards dailyRewards { get; set; }

    public delegate void OnMessage(ServerMessageDailyTokenClaimed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageDailyTokenClaimed message = JsonReader.Deserialize<ServerMessageDailyTokenClaimed>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageDailyTokensClaimFailed : MessageBase {

    public ServerMessageDailyTokensClaimFailed() {
        command = "claimDailyTokensFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageDailyTokensClaimFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageDailyTokensClaimFailed message = JsonReader.Deserialize<ServerMessageDailyTokensClaimFailed>(serializedMessage);
        // Reported before handlers run, so the failure is recorded even if a handler throws. The
        // text is command, a colon and cause, e.g. cause "x" gives "claimDailyTokensFailed:x"; a
        // missing cause concatenates as empty, giving "claimDailyTokensFailed:". Engine.Instance
        // and its platformInterface must be set when this arrives, or the call throws and no
        // handler is told.
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageEmote : MessageBase {

    public ServerMessageEmote() {
        command = "emote";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageEmote message);

    public static MessageBase createMessage(string serializedMessage) {

        // No payload is declared here, so this type only gives the emote command its own event.
        ServerMessageEmote message = JsonReader.Deserialize<ServerMessageEmote>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageEndMatchMakingFailed : MessageBase {

    public ServerMessageEndMatchMakingFailed() {
        command = "endMatchMakingFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageEndMatchMakingFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageEndMatchMakingFailed message = JsonReader.Deserialize<ServerMessageEndMatchMakingFailed>(serializedMessage);
        // Same report format as the other failures, with endMatchMakingFailed before the colon.
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageFBFriends : MessageBase {

    public ServerMessageFBFriends() {
        command = "fbFriends";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageFBFriends message);

    public static MessageBase createMessage(string serializedMessage) {

        // No friend list is declared on this type; handlers learn that the command arrived and
        // whatever MessageBase holds.
        ServerMessageFBFriends message = JsonReader.Deserialize<ServerMessageFBFriends>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageFatalError : MessageBase {

    /// <summary>
    /// The command is spelled as the server sends it.
    /// </summary>
    public ServerMessageFatalError() {
        // Reports from this type begin with this exact spelling, since createMessage builds them
        // from command, so any search through reported errors has to use it too.
        command = "ErrorWhichShouldNewerHappen";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageFatalError message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageFatalError message = JsonReader.Deserialize<ServerMessageFatalError>(serializedMessage);
        // Even a fatal error is reported first and then handed to handlers; what the client does
        // next is left to them.
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageFriendsInviteFailed : MessageBase {

    public ServerMessageFriendsInviteFailed() {
        command = "friendsInviteFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageFriendsInviteFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageFriendsInviteFailed message = JsonReader.Deserialize<ServerMessageFriendsInviteFailed>(serializedMessage);
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageFriendsInvited : MessageBase {

    public ServerMessageFriendsInvited() {
        // Success and failure of an invite arrive as different types, so code waiting for the
        // outcome subscribes to both this event and the friendsInviteFailed one.
        command = "friendsInvited";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageFriendsInvited message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageFriendsInvited message = JsonReader.Deserialize<ServerMessageFriendsInvited>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageGameFinalized : MessageBase {

    public ServerMessageGameFinalized() {
        command = "gameFinalized";
    }

    public static event OnMessage onMessage;
    public SoftCurrency soft { get; set; }
    /// <summary>
    /// qualLeft is a plain count beside soft because SoftCurrency has no qual field, just as Player
    /// keeps qual apart from soft.
    /// </summary>
    public uint qualLeft { get; set; }

    public delegate void OnMessage(ServerMessageGameFinalized message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageGameFinalized message = JsonReader.Deserialize<ServerMessageGameFinalized>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageIllegalMove : MessageBase {

    public ServerMessageIllegalMove() {
        command = "illegalMove";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageIllegalMove message);

    public static MessageBase createMessage(string serializedMessage) {

        // This type has a cause but, unlike the failures that report, does not pass it to
        // platformInterface.Exception; only handlers see it.
        ServerMessageIllegalMove message = JsonReader.Deserialize<ServerMessageIllegalMove>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageKeyValueSaveFailed : MessageBase {

    public ServerMessageKeyValueSaveFailed() {
        // The failure reply for saving a key-value pair uses the tutorial command name, matching
        // tutorialInfoSet on the success type below.
        command = "tutorialInfoSetFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageKeyValueSaveFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageKeyValueSaveFailed message = JsonReader.Deserialize<ServerMessageKeyValueSaveFailed>(serializedMessage);
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageKeyValueSaved : MessageBase {

    /// <summary>
    /// The answer to saveKeyValue (setTutorialInfo) is named tutorialInfoSet.
    /// </summary>
    public ServerMessageKeyValueSaved() {
        command = "tutorialInfoSet";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageKeyValueSaved message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageKeyValueSaved message = JsonReader.Deserialize<ServerMessageKeyValueSaved>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageMatchMakingEnded : MessageBase {

    public ServerMessageMatchMakingEnded() {
        command = "matchMakingEnded";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageMatchMakingEnded message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageMatchMakingEnded message = JsonReader.Deserialize<ServerMessageMatchMakingEnded>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageMatchMakingFailed : MessageBase {

    public ServerMessageMatchMakingFailed() {
        command = "matchMakingFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageMatchMakingFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageMatchMakingFailed message = JsonReader.Deserialize<ServerMessageMatchMakingFailed>(serializedMessage);
        // Only this string overload reports; a failure built in code goes through the other
        // overload and is not reported.
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }

    /// <summary>
    /// Overload for a message built in code (the local match): listeners are notified, nothing
    /// is deserialized or reported.
    /// </summary>
    public static MessageBase createMessage(ServerMessageMatchMakingFailed message) {
        // Overload resolution picks this version for a ServerMessageMatchMakingFailed argument and
        // the string version for a string, so a bare null argument is ambiguous and needs a cast;
        // command and cause are whatever the caller set, the constructor giving matchMakingFailed.
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageNewRewards : MessageBase {

    public ServerMessageNewRewards() {
        command = "newRewards";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// Uses the Reward type of Player.rewards, so handlers can merge the entries into the account's
    /// unclaimed list; null when the JSON has no rewards.
    /// </summary>
    public Reward[] rewards { get; set; }

    public delegate void OnMessage(ServerMessageNewRewards message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageNewRewards message = JsonReader.Deserialize<ServerMessageNewRewards>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessagePingResponse : MessageBase {

    public ServerMessagePingResponse() {
        command = "pingResponse";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessagePingResponse message);

    public static MessageBase createMessage(string serializedMessage) {

        // No payload is declared; any timing of the ping is up to the handlers.
        ServerMessagePingResponse message = JsonReader.Deserialize<ServerMessagePingResponse>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessagePlayCampaignFailed : MessageBase {

    public ServerMessagePlayCampaignFailed() {
        command = "playCampaignFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessagePlayCampaignFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessagePlayCampaignFailed message = JsonReader.Deserialize<ServerMessagePlayCampaignFailed>(serializedMessage);
        // Reported as playCampaignFailed plus the cause, before handlers run.
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessagePlayerData : MessageBase {

    public ServerMessagePlayerData() {
        command = "playerData";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// The full account in one Player, the type OfflineDataController also saves; null when the
    /// JSON has no player key, so handlers check before reading it.
    /// </summary>
    public Player player { get; set; }

    public delegate void OnMessage(ServerMessagePlayerData message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessagePlayerData message = JsonReader.Deserialize<ServerMessagePlayerData>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessagePlayerExitCompleted : MessageBase {

    public ServerMessagePlayerExitCompleted() {
        command = "playerExitCompleted";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// A completion that still carries a cause; it goes to handlers without being reported.
    /// </summary>
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessagePlayerExitCompleted message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessagePlayerExitCompleted message = JsonReader.Deserialize<ServerMessagePlayerExitCompleted>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageProfileInfo : MessageBase {

    /// <summary>
    /// The answer to requestProfileInfo; ConnectionManager registers it under profileInfo.
    /// </summary>
    public ServerMessageProfileInfo() {
        command = "profileInfo";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageProfileInfo message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageProfileInfo message = JsonReader.Deserialize<ServerMessageProfileInfo>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageRewardClaimFailed : MessageBase {

    public ServerMessageRewardClaimFailed() {
        command = "claimRewardFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageRewardClaimFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageRewardClaimFailed message = JsonReader.Deserialize<ServerMessageRewardClaimFailed>(serializedMessage);
        // Reported with claimRewardFailed before the colon, then handed to handlers, which learn
        // the cause but not which reward failed unless MessageBase carries it.
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageRewardClaimed : MessageBase {

    public ServerMessageRewardClaimed() {
        command = "rewardClaimed";
    }

    public static event OnMessage onMessage;
    /// <summary>
    /// rewardId and level match the fields of the Reward being claimed; rewards is a Reward array
    /// like Player.rewards, and qualLeft sits apart from soft since SoftCurrency has no qual.
    /// </summary>
    public string rewardId { get; set; }
    public uint level { get; set; }
    public SoftCurrency soft { get; set; }
    public uint qualLeft { get; set; }
    public Reward[] rewards { get; set; }

    public delegate void OnMessage(ServerMessageRewardClaimed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageRewardClaimed message = JsonReader.Deserialize<ServerMessageRewardClaimed>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageStreakInfo : MessageBase {

    public ServerMessageStreakInfo() {
        command = "streakInfo";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageStreakInfo message);

    public static MessageBase createMessage(string serializedMessage) {

        // No payload is declared here; handlers get only the command and MessageBase fields.
        ServerMessageStreakInfo message = JsonReader.Deserialize<ServerMessageStreakInfo>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageTimeLeft : MessageBase {

    public ServerMessageTimeLeft() {
        command = "timeLeft";
    }

    public static event OnMessage onMessage;

    public delegate void OnMessage(ServerMessageTimeLeft message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageTimeLeft message = JsonReader.Deserialize<ServerMessageTimeLeft>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageTimeLeftFailed : MessageBase {

    public ServerMessageTimeLeftFailed() {
        // The command is timeLeftUnavailable, so reports from this type begin with that string,
        // not with the class name.
        command = "timeLeftUnavailable";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageTimeLeftFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageTimeLeftFailed message = JsonReader.Deserialize<ServerMessageTimeLeftFailed>(serializedMessage);
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageUnitTrainFailed : MessageBase {

    public ServerMessageUnitTrainFailed() {
        command = "unitTrainFailed";
    }

    public static event OnMessage onMessage;
    public string cause { get; set; }

    public delegate void OnMessage(ServerMessageUnitTrainFailed message);

    public static MessageBase createMessage(string serializedMessage) {

        ServerMessageUnitTrainFailed message = JsonReader.Deserialize<ServerMessageUnitTrainFailed>(serializedMessage);
        // Reported as unitTrainFailed plus the cause before any handler runs.
        Engine.Instance.platformInterface.Exception(message.command + ":" + message.cause, false);

        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}

[Serializable]
public class ServerMessageUnitTrained : MessageBase {

    /// <summary>
    /// trainedUnit replaces the unit in the collection; the sacrificed units are removed by id.
    /// </summary>
    public ServerMessageUnitTrained() {
        command = "unitTrained";
    }

    public static event OnMessage onMessage;
    public UnitTile trainedUnit { get; set; }
    public string[] saccedUnitIds { get; set; }
    /// <summary>
    /// soft and progress use the same types as Player.soft and Player.progress (progress holds a
    /// level), so a handler can replace both on the account; saccedUnitIds stays null when the JSON
    /// lacks it.
    /// </summary>
    public SoftCurrency soft { get; set; }
    public Progress progress { get; set; }

    public delegate void OnMessage(ServerMessageUnitTrained message);

    public static MessageBase createMessage(string serializedMessage) {

        // As in every factory here, the returned MessageBase is the very object the handlers
        // received, so a change a handler makes to it is visible to the caller.
        ServerMessageUnitTrained message = JsonReader.Deserialize<ServerMessageUnitTrained>(serializedMessage);
        if (onMessage != null) {
            onMessage(message);
        }
        return message;
    }
}
