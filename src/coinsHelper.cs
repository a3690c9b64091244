/*
 * Shows the player's coins or quals, picked by type, refreshing once at Start and on each player
 * data update until destroyed; any other type shows an empty string.
 */
using UnityEngine;
using TMPro;

public class coinsHelper : MonoBehaviour
{
	public TextMeshProUGUI coinsText;
	public priceType type;

	private PlayerController player;

	void Start()
	{

		if (Engine.Instance.checkIfSplashscreenStarted()) {
			player = Engine.Instance.playerController;
			player.onPlayerDataUpdated += updateCoins;
			updateCoins();
		}
	}

	void Update()
	{
	}

	void OnDestroy()
	{
		if (player != null)
			player.onPlayerDataUpdated -= updateCoins;
	}

	void updateCoins()
	{
		switch (type) {
			case (priceType.coins):
				coinsText.text = "" + player.coins;
				break;
			case (priceType.qual):
				coinsText.text = "" + player.quals;
				break;
			default:
				coinsText.text = "";
				break;
		}
	}
}
