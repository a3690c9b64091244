/*
 * Fills one chat row: keeps the mail, shows its text and the given time as hours and minutes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ChatItemHelper : MonoBehaviour
{
    public string messageId;
    public TextMeshProUGUI timestamp;
    public TextMeshProUGUI message;

    public MailMessage info;

    public void setupChatItem(MailMessage mail, DateTime dateTime)
    {
        info = mail; 
        timestamp.text = string.Format("{0: HH:mm}", dateTime);
        message.text = mail.text;
    }
}
