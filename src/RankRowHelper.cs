/*
 * Fills one leaderboard row with four texts, an optional sprite and a background. Start hides the
 * image; updateInfo only swaps its sprite and does not show it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RankRowHelper : MonoBehaviour
{
    public TextMeshProUGUI number;
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI rank;
    public TextMeshProUGUI score;
    public Image image;
    public Image rowBg;

    void Start()
    {
        image.gameObject.SetActive(false);
    }

    public void updateInfo(string numberText, string nameText, string rankText, string scoreText, Sprite img, bool showBg, Color color)
    {
        number.text = numberText;
        playerName.text = nameText;
        rank.text = rankText;
        score.text = scoreText;
        // A null sprite leaves the previous one in place.
        if(img != null)
        {
            image.sprite = img;
        }
        // showBg picks a white or transparent background; the same color is then applied to all
        // four texts.
        rowBg.color = showBg ? Color.white : Color.clear;
        number.color = color;
        playerName.color = color;
        rank.color = color;
        score.color = color;
    }
}
