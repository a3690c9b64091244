/*
 * Builds the request objects the client sends to the server, one class per command. Each
 * constructor sets the command string inherited from MessageSerializer and keeps its arguments in
 * private fields. It then passes addExpectedResponse one new instance of each server message type
 * that may answer the request, so a request and the replies it waits for are declared in one
 * place. The terms, rating and emote requests register no expected response at all.
 */
using System;

[Serializable]
public class ClientMessageRequestFBFriends : MessageSerializer {
    private string[] fbIds;
    private string ownFbId;

   /// <summary>
   /// Neither idList nor ownId is checked, so a null or empty array is stored as given.
   /// </summary>
   public ClientMessageRequestFBFriends (string[] idList, string ownId) {
        command = "requestFbFriends";
        this.fbIds = idList;
        this.ownFbId = ownId;
        addExpectedResponse(new ServerMessageFBFriends());
    }
}

[Serializable]
public class ClientMessageTermsRead : MessageSerializer {
    public ClientMessageTermsRead() {
        command = "setTermsRead";
    }
}

[Serializable]
public class ClientMessageFriendsInvited : MessageSerializer {
    private string[] inviteIds;
    private string inviteType;

    public ClientMessageFriendsInvited (string[] idList, string type) {

        // Registers both the success type and the failure type as possible replies to one invite
        // request.
        command = "inviteFriends";
        this.inviteIds = idList;
        this.inviteType = type;

        addExpectedResponse(new ServerMessageFriendsInvited());
        addExpectedResponse(new ServerMessageFriendsInviteFailed());
    }
}

[Serializable]
public class ClientMessagePlayCampaign : MessageSerializer {
    private string campaignId;

    public ClientMessagePlayCampaign (string pCampaignId) {
        command = "playCampaign";
        this.campaignId = pCampaignId;

        addExpectedResponse(new ServerMessageGameData());
        addExpectedResponse(new ServerMessagePlayCampaignFailed());
    }
}

[Serializable]
public class ClientMessageSaveKeyValue : MessageSerializer {
    private string id;
    private string value;

    public ClientMessageSaveKeyValue (string key, string pValue) {
        // The key is stored in the field named id and goes out under the setTutorialInfo command
        // string.
        command = "setTutorialInfo";
        this.id = key;
        this.value = pValue;

        addExpectedResponse(new ServerMessageKeyValueSaved());
        addExpectedResponse(new ServerMessageKeyValueSaveFailed());
    }
}

[Serializable]
public class ClientMessageCancelCampaignMatch : MessageSerializer {
    public ClientMessageCancelCampaignMatch() {
        command = "cancelPlayCampaign";

        addExpectedResponse(new ServerMessageCampaignMatchCancelled());
    }
}

[Serializable]
public class ClientMessageEnableAutoplay : MessageSerializer {
    public ClientMessageEnableAutoplay() {
        command = "enableAutoplay";

        addExpectedResponse(new ServerMessageAutoplayEnabled());
    }
}

[Serializable]
public class ClientMessageDisableAutoplay : MessageSerializer {
    public ClientMessageDisableAutoplay() {
        command = "disableAutoplay";

        addExpectedResponse(new ServerMessageAutoplayDisabled());
    }
}

[Serializable]
public class ClientMessageRatingAsked : MessageSerializer {
    /// <summary>
    /// With no access modifier this field is private, like the other payload fields.
    /// </summary>
    string result;
    public ClientMessageRatingAsked(string pResult) {
        command = "ratingAsked";
        this.result = pResult;
    }
}

[Serializable]
public class ClientMessageSendEmote : MessageSerializer {
    private string emoteId;

    public ClientMessageSendEmote(string pEmoteId) {
        command = "sendEmote";
        this.emoteId = pEmoteId;
    }
}

[Serializable]
public class ClientMessageTrainUnit : MessageSerializer {
    private string updateId;
    private string[] sacrificeIds;
    /// <summary>
    /// The coin cost is stored as a signed int exactly as passed; nothing here rejects a negative
    /// value.
    /// </summary>
    private int coins;
    private UnitPowers directionPriority;

    public ClientMessageTrainUnit(string tileId, string[] sacrificeTileIds, int coinCost, UnitPowers pDirectionPriority) {

        command = "trainUnit";
        updateId = tileId;
        sacrificeIds = sacrificeTileIds;
        coins = coinCost;
        directionPriority = pDirectionPriority;
        // The failure type is registered before the success type here, the reverse of the other
        // requests in this file.
        addExpectedResponse(new ServerMessageUnitTrainFailed());
        addExpectedResponse(new ServerMessageUnitTrained());
    }
}
