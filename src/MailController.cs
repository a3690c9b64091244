/*
 * Keeps the client's mail inbox in step with the server, as two lists: feedback threads (types
 * "feedbackReply" and "playerFeedback") and all other mail. A game-config message rebuilds both
 * lists from the config through createInbox. New-mail and feedback-sent messages merge partial
 * updates through checkMessages, which ends in updateInbox. Both of these paths sort by timestamp,
 * recount messages whose status is "new" and raise onInboxUpdate. Read and remove requests go to
 * the server through the connection, and the local status changes at once without waiting for a
 * reply; failure replies are only logged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MailController : MonoBehaviour {

    /// <summary>
    /// Raised at the end of createInbox and updateInbox; setChatMessagesAsShown and
    /// sendMessageShownMessage change the counts without raising it.
    /// </summary>
    public delegate void OnInboxUpdate();
    public event OnInboxUpdate onInboxUpdate;

    /// <summary>
    /// True while either list holds a message whose status is "new"; it is set alongside the two
    /// counters below.
    /// </summary>
    public bool unreadMessages;
    public int unreadMessagesCount;
    public int unreadFeedbackMessagesCount;

    public List<MailMessage> messages = new List<MailMessage>();
    public List<MailMessage> feedbackMessages = new List<MailMessage>();

    /// <summary>
    /// Cached in Start, so sendFeedbackMessage, sendRemoveMessage and sendMessageShownMessage
    /// depend on Start having run first.
    /// </summary>
    ConnectionManager mConnection;

    /// <summary>
    /// Each of the eight handlers subscribed here is removed again in OnDestroy, so the static
    /// server-message events keep no reference to a destroyed controller.
    /// </summary>
    void Start()
    {
        mConnection = Engine.Instance.connection;

        ServerMessageNewMailMessages.onMessage += OnNewMessages;
        ServerMessageFeedbackSent.onMessage += OnFeedbackSuccess;
        ServerMessageFeedbackFailed.onMessage += OnFeedBackFailed;
        ServerMessageSetMessageRemovedFailed.onMessage += OnMessageRemoveFailed;
        ServerMessageSetMessageShownFailed.onMessage += OnMessageSetShownFailed;
        ServerMessageGameConfig.onMessage += OnMessageGameConfig;
        ServerMessageRewardClaimed.onMessage += OnMessageClaimSuccess;
        ServerMessageRewardClaimFailed.onMessage += OnMessageClaimFailed;
    }

    void OnDestroy() 
    {
        ServerMessageFeedbackSent.onMessage -= OnFeedbackSuccess;
        ServerMessageFeedbackFailed.onMessage -= OnFeedBackFailed;
        ServerMessageNewMailMessages.onMessage -= OnNewMessages;

        ServerMessageSetMessageRemovedFailed.onMessage -= OnMessageRemoveFailed;
        ServerMessageSetMessageShownFailed.onMessage -= OnMessageSetShownFailed;
        ServerMessageGameConfig.onMessage -= OnMessageGameConfig;
        ServerMessageRewardClaimed.onMessage -= OnMessageClaimSuccess;
        ServerMessageRewardClaimFailed.onMessage -= OnMessageClaimFailed;

    }

    /// <summary>
    /// Rebuilds both lists from the full mail array in the game config. When that array is null,
    /// the current lists and counts are kept, yet onInboxUpdate still fires.
    /// </summary>
    public void createInbox()
    {
     
        if (Engine.Instance.connection.config.mail != null)
        {
            unreadMessages = false;
            unreadMessagesCount = 0;
            unreadFeedbackMessagesCount = 0;
            messages.Clear();
            feedbackMessages.Clear();

            MailMessage[] serverMessages = Engine.Instance.connection.config.mail;
            List<MailMessage> feedbackMessagesTemp = new List<MailMessage>();
            List<MailMessage> messagesTemp = new List<MailMessage>();

            //clone server messages to list
            for (int i = 0; i < serverMessages.Length; i++)
            {
				
				//feedback messages
				if (serverMessages[i].type == "feedbackReply" || serverMessages[i].type == "playerFeedback")
                {
					// Messages with the same messageId collapse into one entry, keeping the copy
					// with the larger timeStamp. For example, copies stamped 10 and 12 leave only
					// the 12 one, in the slot where the first copy was added.
					bool existing = false;

					//always remove possible duplicate messages first
					for (int j = 0; j < feedbackMessagesTemp.Count; j++)
	                    {
	                        if (serverMessages[i].messageId == feedbackMessagesTemp[j].messageId)
	                        {
	                            existing = true;
	                            if (serverMessages[i].timeStamp > feedbackMessagesTemp[j].timeStamp)
	                            {
	                                feedbackMessagesTemp[j] = serverMessages[i];
	                            }
	                        }

	                    }

					if (!existing)
					{
						feedbackMessagesTemp.Add (serverMessages [i]);
					}
                }
                else
                {
                    bool existing = false;
                    for (int j = 0; j < messagesTemp.Count; j++)
                    {
                        if (serverMessages[i].messageId == messagesTemp[j].messageId)
                        {
                            existing = true;
                            if (serverMessages[i].timeStamp > messagesTemp[j].timeStamp)
                            {
                                messagesTemp[j] = serverMessages[i];
                            }
                        }

                    }

                    if (!existing)
                    {
                        messagesTemp.Add(serverMessages[i]);
                    }
                }

                    // Replaces the cleared member lists with the working lists, so the counting
                    // below sees the deduplicated messages.
                    feedbackMessages = feedbackMessagesTemp;
                    messages = messagesTemp;
            }
            
            //check unread messages
            for (int i = 0; i < feedbackMessages.Count; i++)
            {
                if (feedbackMessages[i].status == "new")
                {
                    unreadMessages = true;
                    unreadFeedbackMessagesCount++;
                }
            }

            for (int i = 0; i < messages.Count; i++)
            {
                if (messages[i].status == "new")
                {
                    unreadMessages = true;
                    unreadMessagesCount++;
                }
            }
            
            //order by timestamp
			feedbackMessages = feedbackMessages.OrderBy(x => x.timeStamp).ToList();
			// Runs after the timestamp sort because it only compares neighbouring entries that
			// share a timestamp.
			manualSort ();

            messages = messages.OrderBy(x => x.timeStamp).ToList();
			
        }
        if (onInboxUpdate != null) onInboxUpdate();
    }

    /// <summary>
    /// Re-sorts and recounts the lists already held; checkMessages calls it after merging an update
    /// into them.
    /// </summary>
    public void updateInbox()
    {
        //order by timestamp
		feedbackMessages = feedbackMessages.OrderBy(x => x.timeStamp).ToList();
		manualSort ();

        messages = messages.OrderBy(x => x.timeStamp).ToList();

        unreadMessagesCount = 0;
        unreadFeedbackMessagesCount = 0;
        unreadMessages = false;
        for (int i = 0; i < messages.Count; i++)
        {
            if (messages[i].status == "new")
            {
                unreadMessages = true;
                unreadMessagesCount++;
            }
        }

        for (int i = 0; i < feedbackMessages.Count; i++)
        {
            if (feedbackMessages[i].status == "new")
            {
                unreadMessages = true;
                unreadFeedbackMessagesCount++;
            }
        }

        if (onInboxUpdate != null) onInboxUpdate();
    }

	/// <summary>
	/// Walks the sorted feedback list. When a playerFeedback entry has the same timestamp as the
	/// entry before it, it swaps the two so the player's message comes first: [reply@5, player@5]
	/// becomes [player@5, reply@5]. temp is set after the swap, so it then holds the moved reply.
	/// </summary>
	private void manualSort ()
	{
		MailMessage temp = new MailMessage ();
		for (int i = 0; i < feedbackMessages.Count; i++) {
			if (temp.timeStamp == feedbackMessages [i].timeStamp && feedbackMessages [i].type == "playerFeedback") {
				MailMessage playerFeedback = feedbackMessages [i];
				feedbackMessages [i] = temp;
				feedbackMessages [i - 1] = playerFeedback;

			}
			temp = feedbackMessages [i];
		}
	}
	
    public void sendFeedbackMessage(string title, string text)
    {
        mConnection.sendFeedback(title, text);
    }

    public void claimReward(MailReward reward)
    {
		Debug.Log ("MC claimreward");
        Engine.Instance.playerController.claimReward(reward);
    }

    /// <summary>
    /// Marks every unread feedback message shown, both on the server and locally. It then recounts
    /// both lists from scratch rather than relying on the decrements in sendMessageShownMessage.
    /// </summary>
    public void setChatMessagesAsShown()
    {
        //mark all feedback messages seen
        for (int i = 0; i < feedbackMessages.Count; i++)
        {
            if (feedbackMessages[i].status == "new")
            {
                sendMessageShownMessage(feedbackMessages[i].messageId);
                feedbackMessages[i].status = "shown";
            }
        }


        //recount the unread messages
        unreadFeedbackMessagesCount = 0;
        unreadMessagesCount = 0;
        unreadMessages = false;
        for (int i = 0; i < feedbackMessages.Count; i++)
        {
            if (feedbackMessages[i].status == "new")
            {
                unreadMessages = true;
                unreadFeedbackMessagesCount++;
            }
        }

        for (int i = 0; i < messages.Count; i++)
        {
            if (messages[i].status == "new")
            {
                unreadMessages = true;
                unreadMessagesCount++;
            }
        }
    }


    public void sendRemoveMessage(string id)
    {
        mConnection.setMessageRemoved(id);
    }

    /// <summary>
    /// Tells the server first, then updates only the regular messages list: each match is set to
    /// "shown" and unreadMessagesCount drops by one. Feedback entries with this id are left for the
    /// caller to mark, as setChatMessagesAsShown and checkMessages do.
    /// </summary>
    public void sendMessageShownMessage(string id)
    {
        mConnection.setMessageShown(id);

        for (int i = 0; i < messages.Count; i++)
        {
            if (messages[i].messageId == id)
            {
                messages[i].status = "shown";
                unreadMessagesCount--;
                if (unreadMessagesCount <= 0)
                {
                    unreadMessages = false;
                }
            }
        }
    }

    /// <summary>
    /// Merges a partial update into the existing lists instead of rebuilding them from the config.
    /// </summary>
    private  void checkMessages(MailMessage[] mail)
    {
        for (int i = 0; i < mail.Length; i++)
        {
            if (mail[i].type != "feedbackReply" && mail[i].type != "playerFeedback")
            {
                //try to find natch in messages
                int index = messages.FindIndex(item => item.messageId == mail[i].messageId);
                // A known regular message is replaced by the incoming copy but keeps a local
                // "shown" status, so a read message does not turn unread again. The copy goes to
                // the end of the list until updateInbox re-sorts by timestamp.
                if (index >= 0)
                {
                    if (messages[index].status == "shown")
                    {
                        mail[i].status = "shown";
                    }

                    messages.RemoveAt(index);
                    messages.Add(mail[i]);
                }
                else
                {
                    messages.Add(mail[i]);
                }
            }
            else
            {
                //try to find natch in messages
                bool found = feedbackMessages.Any(item => item.messageId == mail[i].messageId);
                // Feedback that already exists is never replaced by the incoming copy; only its
                // read state is set here and sent to the server.
                if (!found)
                {
                    feedbackMessages.Add(mail[i]);
                }
                else
                {
                    if (found && feedbackMessages.First(item => item.messageId == mail[i].messageId).status == "new")
                    {
                        //dont like this, but need to somehow mark the shown also here, because
                        //we might get partial message updates from server now
                        sendMessageShownMessage(mail[i].messageId);
                        feedbackMessages.First(item => item.messageId == mail[i].messageId).status = "shown";
                    }
                }
            }
        }

      

        // Re-sorts and recounts once after the whole batch, then raises onInboxUpdate.
        updateInbox();
    }

    private void OnMessageClaimSuccess(ServerMessageRewardClaimed message)
    {
        Debug.Log("OnMessageClaimSuccess");
    }

    private void OnMessageClaimFailed(ServerMessageRewardClaimFailed message)
    {
        Debug.Log("OnMessageClaimFailed: "+message.cause);
    }

    /// <summary>
    /// The config carries the complete mailbox, so it triggers a full rebuild rather than a merge.
    /// </summary>
    private void OnMessageGameConfig(ServerMessageGameConfig message)
    {
        createInbox();
    }

    private void OnNewMessages(ServerMessageNewMailMessages message)
    {
        Debug.Log("---NEW MSGS---");
        checkMessages(message.mail);
    }

    /// <summary>
    /// The feedback-sent reply also carries mail, so the new thread entry is merged like any other
    /// update.
    /// </summary>
    private void OnFeedbackSuccess(ServerMessageFeedbackSent message)
    {
        Debug.Log(message.command);
        Debug.Log("OnFeedbackSuccess!");

        Debug.Log("---NEW MSGS---");
        checkMessages(message.mail);
    }

    private void OnFeedBackFailed(ServerMessageFeedbackFailed message)
    {
        Debug.Log("OnFeedBackFailed: " + message.cause);
    }

    /// <summary>
    /// A failed removal or shown-update is only logged; the local status already set by
    /// sendMessageShownMessage or setChatMessagesAsShown stays as it is.
    /// </summary>
    private void OnMessageRemoveFailed(ServerMessageSetMessageRemovedFailed message)
    {
        Debug.Log("OnMessageRemoveFailed: "+message.cause);
    }

    private void OnMessageSetShownFailed(ServerMessageSetMessageShownFailed message)
    {
        Debug.Log("OnMessageSetShownFailed: " + message.cause);
    }
}
