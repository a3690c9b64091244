/*
 * Writes the player's four chest token counts into their labels, once at start and again on every
 * player data update.
 */
using Facebook.Unity;
using TMPro;
using System;
using UnityEngine;
using UnityEngine.UI;
using JsonFx.Json;
using UnityEngine.Events;
using Object = UnityEngine.Object;
public class keysPanelScript : MonoBehaviour
{
    public TextMeshProUGUI commonCount;
    public TextMeshProUGUI uncommonCount;
    public TextMeshProUGUI rareCount;
    public TextMeshProUGUI epicCount;
    private PlayerController player;
    // Start is called before the first frame update
    void Start()
    {
        // If this check fails, player stays null and OnDestroy skips the unsubscribe.
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
            player = Engine.Instance.playerController;
            updateKeys();
            player.onPlayerDataUpdated += updateKeys;
        }
    }

    private void OnDestroy()
    {
        if (player != null)
        {
            player.onPlayerDataUpdated -= updateKeys;
        }
    }
    /// <summary>
    /// Reads player.chestTokens afresh on each call, so the labels always match the latest data.
    /// </summary>
    void updateKeys()
    {
        ChestTokens keys = player.chestTokens;
        commonCount.text = keys.ctCom.ToString();
        uncommonCount.text = keys.ctUnc.ToString();
        rareCount.text = keys.ctRare.ToString();
        epicCount.text = keys.ctEpic.ToString();
    }
}
