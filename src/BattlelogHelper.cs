/*
 * Fills one battle log row from a LogItem with both names, both scores, a signed score change, the
 * avatars, and a row of star or skull icons under scoreHolder. setupItem stores the match time, so
 * updateTimer can turn the elapsed time into an "N units ago" label. setupItem calls updateTimer
 * once, and callers may call it again to refresh the label.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class BattlelogHelper : MonoBehaviour
{
	public TextMeshProUGUI playerName;
	public TextMeshProUGUI opponentName;
	public TextMeshProUGUI playerScore;
	public TextMeshProUGUI opponentScore;
	public TextMeshProUGUI scoreChange;
	public TextMeshProUGUI time;
	public GameObject skullPrefab;
	public GameObject starPrefab;
	public Transform scoreHolder;
	public Image playerAvatar = null;
	public Image opponentAvatar = null;

	private DateTime timeStamp;

	public void setupItem(LogItem item) {
		playerName.text = item.playerName;
		opponentName.text = item.opponentName;
		playerScore.text = item.playerCurrentScore.ToString();
		opponentScore.text = item.opponentScore.ToString();

		// Positive changes get an explicit plus sign, negative values already carry their minus,
		// and zero shows as "0".
		if (item.scoreChange > 0) {
			scoreChange.text = "+" + item.scoreChange.ToString();
		}
		else
			scoreChange.text = item.scoreChange.ToString();

		timeStamp = item.time;

		setStars(item.result);
		updateTimer();

		ValmeniaUtilities.loadAvatar(playerAvatar, item.playerAvatar, false, true);
		ValmeniaUtilities.loadAvatar(opponentAvatar, item.opponentAvatar, false, true);
	}

	void setStars(string result) {
		int stars = 0;
		bool isWin = false;


		// The result is read as text. If it starts with "win", the icon count is the digit at
		// index 3, so "win3" gives three stars. Any other result gives skulls, counted from the
		// digit at index 4. Strings too short for these indexes throw.
		if (result.Substring(0, 3) == "win") {
			isWin = true;
		}
		if (isWin) {
			stars = Convert.ToInt32(result.Substring(3, 1));
			for (int i = 0; i < stars; i++) {
				GameObject star = Instantiate(starPrefab, scoreHolder);
			}
		}
		else {
			stars = Convert.ToInt32(result.Substring(4, 1));
			for (int i = 0; i < stars; i++) {
				GameObject skull = Instantiate(skullPrefab, scoreHolder);
			}
		}
	}

	public void updateTimer() {

		// Fractional seconds are dropped and only the largest nonzero unit is shown, so 90000
		// seconds gives "1 day ago". An elapsed time under one second, or a time in the future,
		// leaves the label empty.
		int timeDif = (int)(DateTime.Now - timeStamp).TotalSeconds;
		TimeSpan timeSpan = TimeSpan.FromSeconds(timeDif);

		string timeLeft = String.Empty;

		if (timeSpan.Days > 0) {
			if (timeSpan.Days < 2) {
				timeLeft = string.Format("{0} day ago", timeSpan.Days.ToString());
			}
			else {
				timeLeft = string.Format("{0} days ago", timeSpan.Days.ToString());
			}
		}
		else if (timeSpan.Hours > 0) {
			if (timeSpan.Hours < 2) {
				timeLeft = string.Format("{0} hour ago", timeSpan.Hours.ToString());
			}
			else {
				timeLeft = string.Format("{0} hours ago", timeSpan.Hours.ToString());
			}
		}
		else if (timeSpan.Minutes > 0) {
			if (timeSpan.Minutes < 2) {
				timeLeft = string.Format("{0} minute ago", timeSpan.Minutes.ToString());
			}
			else {
				timeLeft = string.Format("{0} minutes ago", timeSpan.Minutes.ToString());
			}
		}
		else if (timeSpan.Seconds > 0) {
			if (timeSpan.Seconds < 2) {
				timeLeft = string.Format("{0} second ago", timeSpan.Seconds.ToString());
			}
			else {
				timeLeft = string.Format("{0} seconds ago", timeSpan.Seconds.ToString());
			}
		}
		time.text = timeLeft;
	}
}
