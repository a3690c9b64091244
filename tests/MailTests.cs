// Mail and feedback: a mail read and its reward claimed, and feedback sent, through MailController and
// ConnectionManager against the game-server stand-in, with the inbox, the feedback chat and the
// unread counts after each step.

public class MailTests
{
    [Fact]
    public void FeedbackAndAMailRewardChangeTheInboxAndItsCounts()
    {
        using GameRun run = GameRun.AtMainMenu();
        MailController mail = Engine.Instance.mailController;
        PlayerController player = Engine.Instance.playerController;

        // the stand-in's new player: a welcome mail and a season gift of 200 coins and 20 qual, both unread
        Assert.True(run.RunUntil(() => mail.messages.Count == 2, 10), "no inbox");
        Assert.Equal(2, mail.unreadMessagesCount);
        Assert.Empty(mail.feedbackMessages);
        mail.sendMessageShownMessage(mail.messages.Single(m => m.type == "info").messageId);
        Assert.Equal(1, mail.unreadMessagesCount);

        MailMessage gift = mail.messages.Single(m => m.rewardInfo != null);
        bool claimed = false;
        PlayerController.OnRewardClaimed onClaimed = m => claimed = true;
        player.onRewardClaimed += onClaimed;
        mail.claimReward(gift.rewardInfo);
        Assert.True(run.RunUntil(() => claimed, 10), "no answer to the claim");
        player.onRewardClaimed -= onClaimed;
        Assert.Equal((1200u, 70u), (player.coins, player.quals));
        Assert.Empty(player.otherRewards);

        // feedback comes back at once, the reply a second later and unread
        mail.sendFeedbackMessage("Feedback", "The new units are great");
        Assert.True(run.RunUntil(() => mail.feedbackMessages.Count == 2, 10), "no reply");
        Assert.Equal(new[] { "playerFeedback", "feedbackReply" }, mail.feedbackMessages.Select(m => m.type));
        Assert.Equal("The new units are great", mail.feedbackMessages[0].text);
        Assert.Equal(1, mail.unreadFeedbackMessagesCount);
        Assert.Equal(2, mail.messages.Count);

        // the answer to more feedback carries the chat again: the unread reply in it is read now
        mail.sendFeedbackMessage("Feedback", "And another");
        Assert.True(run.RunUntil(() => mail.feedbackMessages.Count == 3, 10), "no answer to the feedback");
        Assert.Equal(0, mail.unreadFeedbackMessagesCount);
        Assert.Equal("shown", mail.feedbackMessages.Single(m => m.type == "feedbackReply").status);
    }
}
