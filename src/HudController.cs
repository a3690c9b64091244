/*
 * Runs the in-match HUD: the autoplay toggle, a forfeit button that confirms through DialogSystem,
 * opponent info, a row of star or skull icons, and a turn banner that moves the timer. Toggle
 * changes go through SetAutoplay, which reports them to the match controller and, in local
 * matches, applies them with ToggleAutoPlay. Turn banners are coroutines, and only the most recent
 * one is kept through indicatorRoutine. mTurnBarEnabled is set in Start and cleared by
 * showGameEndDialog, after which turn updates hide the bar instead.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityStandardAssets.CrossPlatformInput;

public class HudController : MonoBehaviour {
    public Toggle buttonAutoplay;
	public Button buttonForfeit;
	public RectTransform timerRect;  
	public RectTransform timerParent, timerAlternateParent;  
	public GameObject OpponentTurnBar;
    public GameObject autoplayHolder;
	public Image[] stars;
	/// <summary>
	/// Last score shown in the icon row: its sign chooses star (positive) or skull (negative), and
	/// its magnitude is the number of visible icons.
	/// </summary>
	private int mScore;
	private bool mTurnBarEnabled = false;
	private bool mAutoplayEnabled = false;
	private Sprite mAutoPlayOn, mAutoPlayoff;


	public Sprite skull;
	public Sprite star;

	public CameraController cameraController {
		get; 
		set;
	}

	public bool autoplayEnabled {
		get { return mAutoplayEnabled; }
	}

	private DialogSystem mDialogSystem;

	private MatchController mMatchController;
    public Image opponentAvatar;
	public TextMeshProUGUI opponentName;
	public TextMeshProUGUI opponentTilesLeft;
    public MatchTimer timer;

    public Color redColor = new Color(189f / 255f, 41f / 255f, 25f / 255f, 1f);
    public Color blueColor = new Color(0f, 118f / 255f, 217f / 255f, 1f);


    public event System.Action AutoPlayEnabledAction;

    /// <summary>
    /// Both toggle listeners run on every change: the first clears the camera override, the second
    /// forwards the value to SetAutoplay. SetStarScore(0) returns at once while mScore is still 0.
    /// </summary>
    void Start() {        
        mAutoPlayOn = buttonAutoplay.spriteState.highlightedSprite;
		mAutoPlayoff = buttonAutoplay.image.sprite;

		buttonAutoplay.onValueChanged.AddListener (delegate
		{
			if(cameraController != null) {
				cameraController.enableOverride = false;
			}
		});
        
		buttonAutoplay.onValueChanged.AddListener (delegate(bool enabled)
		{
			SetAutoplay(enabled);
		});
        
		buttonForfeit.onClick.AddListener(delegate 
		{
			ForfeitButtonClick();
		});
        

		Engine.Instance.platformInterface.backButtonPress += onBackButtonPress;

		mMatchController = Engine.Instance.matchController;
		mTurnBarEnabled = true;

		StartCoroutine(SetStarScore(0));
	}

	/// <summary>
	/// Negative hand sizes are ignored, so the last shown count stays.
	/// </summary>
	public void updateOpponentTilesLeft(int handSize) {
		if(handSize >= 0) {
			opponentTilesLeft.text = handSize.ToString();
		}
	}

	void OnDestroy() {
        if (Engine.Instance != null) {
		    Engine.Instance.platformInterface.backButtonPress -= onBackButtonPress;
        }
	}

	private void onBackButtonPress() {
		ForfeitButtonClick();
	}

	/// <summary>
	/// Yes sends a forfeit to the match controller; No has no action and only closes the dialog.
	/// </summary>
	public void ForfeitButtonClick()
	{
		DialogForfeitDetails details = new DialogForfeitDetails();
		details.buttonYes = new DialogButtonDetails{buttonTitle = "Yes", action = SendForfeit};
		details.buttonNo = new DialogButtonDetails{buttonTitle = "No", action = null};
		
		DialogSystem.instance.createDialog(details);
	}

	void DemoForfeit()
	{
		Engine.Instance.sceneHelper.LoadScene("DemoScene");
	}

    void SendForfeit() {
        mMatchController.SendForfeit();
    }

	public void setOpponentName(string name) {
		opponentName.text = name;
	}

    public void setOpponentAvatar(string name) {
        // A loaded avatar is resized to 130 by 160; otherwise a fixed fallback sprite is loaded
        // from Resources.
        if (ValmeniaUtilities.loadAvatar(opponentAvatar, name)) {
            opponentAvatar.GetComponent<RectTransform>().sizeDelta = new Vector2(130f, 160f);
        } else {
		    opponentAvatar.sprite = Resources.Load<Sprite>("Avatars/com_walk_inf1");
        }
    }



    /// <summary>
    /// Only enabling raises AutoPlayEnabledAction; DisableAutoplay raises nothing.
    /// </summary>
    public void EnableAutoplay() {
		Debug.Log ("HudController->EnableAutoPlay()");
        ToggleAutoPlay(true);
		StartCoroutine (ShowAutoplayIndicator (true));

        //fire event        
        if (AutoPlayEnabledAction != null)
        {
            AutoPlayEnabledAction();
        }

    }

    public void DisableAutoplay() {
		Debug.Log ("HudController->DisableAutoplay()");
        ToggleAutoPlay(false);
		StartCoroutine (ShowAutoplayIndicator (false));
    }

	/// <summary>
	/// The banner text and the spinning icon change only on a real change. mAutoplayEnabled is
	/// assigned before isOn, so the onValueChanged callback that reaches SetAutoplay sees no change
	/// and sends nothing further. Disabling always redraws the turn indicator for the current turn.
	/// </summary>
	public void ToggleAutoPlay(bool enabled)
	{
		if(mAutoplayEnabled != enabled) {
			StartCoroutine(showAutoplayText(enabled));
			buttonAutoplay.GetComponentInChildren<UnityStandardAssets.Utility.AutoMoveAndRotate>().enabled = enabled;
        }
        mAutoplayEnabled = enabled;
		if(!enabled){
			MonoBehaviour.print("-----------------------AAAAAAAAAAAAAAAAAAAAAAAAAAAAAA---------------------------------");
			handleTurnIndicator(mMatchController.isPlayerTurn, 2f);
		}

        if (buttonAutoplay.isOn != enabled) {
            buttonAutoplay.isOn = enabled;
			Debug.Log("<color=teal> buttonAutoplay.isOn = " + buttonAutoplay.isOn + "</color>");
        }
	}

    /// <summary>
    /// When autoplay is off the banner is hidden first, then the value goes through SetAutoplay
    /// like a toggle change.
    /// </summary>
    public void updateStates(bool autoplayEnabled) {
        if (!autoplayEnabled) {
            OpponentTurnBar.SetActive(false);
        }
		SetAutoplay(autoplayEnabled);
    }

	/// <summary>
	/// Sends to the match controller only when the value differs from mAutoplayEnabled. Only local
	/// matches apply the state here; otherwise mAutoplayEnabled stays as it was.
	/// </summary>
	public void SetAutoplay(bool enabled)
	{
		if(enabled)
		{
            Debug.Log("SetAutoplay TRUE");
			if(mAutoplayEnabled == false) {
				mMatchController.SendAutoplay(enabled);
				if(mMatchController.matchType == MatchController.MatchType.local) {
                    ToggleAutoPlay(true);
                }
			}
		}
		else
		{
            Debug.Log("SetAutoplay FALSE");
			if(mAutoplayEnabled == true) {
				mMatchController.SendAutoplay(enabled);
				if(mMatchController.matchType == MatchController.MatchType.local) {
                    ToggleAutoPlay(false);
                }
			}
		}
	}
    /// <summary>
    /// Always hides the timer; enabling shows the banner with autoplay text, and disabling starts
    /// ShowTurnIndicator with false.
    /// </summary>
    private IEnumerator showAutoplayText(bool enabled)
	{
		OpponentTurnBar.SetActive(enabled);
		timerRect.gameObject.SetActive(false);

		
		if(enabled){
			OpponentTurnBar.GetComponentInChildren<TextMeshProUGUI>().text = "Autoplay enabled...";
		}else if(enabled == false){
			StartCoroutine (ShowTurnIndicator (enabled));
		}
		
		
		yield return null;
	}
	

	public void playerPlayedTile() {
		timer.setMode(MatchTimer.Mode.off);
	}

	/// <summary>
	/// Same-sign changes only fade the difference, 0.3 seconds per icon. For example, going from 3
	/// to 1 fades out every index from 1 up, and going from 1 to 3 fades in indices 1 and 2. Any
	/// change of sign, or a change to or from zero, fades all icons out, swaps the sprite (a skull
	/// when negative), and fades in the first |count| icons. So going from 2 to -1 ends with one
	/// skull.
	/// </summary>
	public IEnumerator SetStarScore(int count) {
		if(mScore == count) {
			yield break;
		}
		int thisRound = count;
		bool updated = false;

		if((mScore > 0 && count > 0) ||
			mScore < 0 && count < 0) {
			if(mScore != 0) {
				count = Mathf.Abs(count);
				mScore = Mathf.Abs(mScore);
				if(mScore > count) {
					for(int i = stars.Length - 1; i >= 0; i--) {
						if(i >= count) {
							stars[i].CrossFadeAlpha(0f, 0.5f, false);
							yield return new WaitForSeconds(0.3f);
						}
					}
				}
				else if(mScore < count) {
					for(int i = 0; i < stars.Length; i++) {
						if(i >= mScore && i < count) {
							stars[i].CrossFadeAlpha(1f, 0.5f, false);
							yield return new WaitForSeconds(0.3f);
						}
					}
				}
				updated = true;
			}
		}

		if(!updated) {
			Sprite newSprite = star;
			if(count < 0) {
				newSprite = skull;
			}
			count = Mathf.Abs(count);
			
			for(int i = stars.Length-1; i >= 0; i--) {
				stars[i].CrossFadeAlpha(0f, 0.5f, false);
				yield return new WaitForSeconds(0.3f);
			}

			yield return new WaitForSeconds(0.5f);

			for(int i = 0; i < stars.Length; i++) {
				stars[i].sprite = newSprite;
				if(i < count) {
					stars[i].CrossFadeAlpha(1f, 0.5f, false);
					yield return new WaitForSeconds(0.3f);
				}
			}
		}

		// Restores the signed target, because mScore was overwritten with its absolute value
		// above.
		mScore = thisRound;
	}

    Coroutine indicatorRoutine = null;
	/// <summary>
	/// A new call stops the previous banner sequence so two sequences never interleave. Once the
	/// turn bar is disabled, the banner is hidden and every coroutine on this component stops,
	/// including star animations.
	/// </summary>
	public void handleTurnIndicator(bool playerTurn, float delay = 2f) {
		if(mTurnBarEnabled) {
            if (indicatorRoutine != null) {
                StopCoroutine(indicatorRoutine);
            }
            indicatorRoutine = StartCoroutine(ShowTurnIndicator(playerTurn));
		}
		else {
			OpponentTurnBar.SetActive(false);
			StopAllCoroutines();
		}
	}

    /// <summary>
    /// While autoplay is on, only the turn sound plays. On the opponent's turn the banner shows
    /// only if the opponent still holds tiles, and the timer moves to the alternate parent. On the
    /// player's turn the banner fades in and then out, and afterwards the timer returns to its main
    /// parent.
    /// </summary>
    public IEnumerator ShowTurnIndicator(bool playerTurn) {
        if (!mAutoplayEnabled) {

            timerRect.gameObject.SetActive(true);
            if (!playerTurn) {
                OpponentTurnBar.SetActive(mMatchController.gameData.opponentHandCount > 0);
                OpponentTurnBar.GetComponentInChildren<TextMeshProUGUI>().text = "Opponent is playing...";

                timerRect.transform.SetParent(timerAlternateParent);
                //reset position to top panel
                timerRect.anchoredPosition = new Vector2(0f, 0f);

                StartCoroutine(ValmeniaTween.fade(OpponentTurnBar.GetComponent<SpriteRenderer>(), 1f, 1f));
            }
            else if (playerTurn) {
                CameraController cam = Camera.main.GetComponent<CameraController>();

                // Waits while the camera shows the opponent's view and no camera animation is
                // running; it continues as soon as an animation starts or the view changes.
                while (cam.isOpponentView && !cam.cameraAnimationRunning) {
                    yield return null;
                }
                timerRect.gameObject.SetActive(false);

                OpponentTurnBar.SetActive(true);
				OpponentTurnBar.GetComponentInChildren<TextMeshProUGUI>().text = "Your turn!";
                yield return StartCoroutine(ValmeniaTween.fade(OpponentTurnBar.GetComponent<SpriteRenderer>(), 1f, 1f));

                yield return new WaitForSeconds(0f);

                StartCoroutine(ValmeniaTween.fade(OpponentTurnBar.GetComponent<SpriteRenderer>(), 0f, 1f));

                yield return new WaitForSeconds(1f);

                timerRect.gameObject.SetActive(true);
                timerRect.transform.SetParent(timerParent);
                //Resetting postion to center of Box
                timerRect.anchoredPosition = new Vector2(252f, 487.2f);
				OpponentTurnBar.SetActive(false);
            }
            else {
                timerRect.transform.SetParent(timerParent);
                timerRect.anchoredPosition = new Vector2(252f, 487.2f);
                StartCoroutine(ValmeniaTween.fade(OpponentTurnBar.GetComponent<SpriteRenderer>(), 0f, 1f));
            }
            // Runs after the player-turn sequence finishes, so the timer mode changes only once
            // the banner is gone.
            timer.setMode(playerTurn);
        }

		yield return null;
		AudioManager.Instance.PlaySound(SfxSingle.turn_change);

    }

    public IEnumerator ShowAutoplayIndicator(bool active) {

        yield return null;
    }

	/// <summary>
	/// Clears autoplay locally before setting isOn, so the resulting SetAutoplay(false) sends
	/// nothing. Clearing mTurnBarEnabled stops later turn updates. The dialog appears after one
	/// second, and the screen is kept awake one second later.
	/// </summary>
	public IEnumerator showGameEndDialog(DialogGameEndDetails details) {
		 
		mTurnBarEnabled = false;
		timer.setMode(MatchTimer.Mode.off);
		OpponentTurnBar.SetActive(false);
		buttonAutoplay.GetComponentInChildren<UnityStandardAssets.Utility.AutoMoveAndRotate>().enabled = false;
		mAutoplayEnabled = false;
		buttonAutoplay.isOn = false; 

		yield return new WaitForSeconds(1f);

        if (details != null) {
		    DialogSystem.instance.createDialog(details);
        }

		yield return new WaitForSeconds(1f);

		if(Screen.sleepTimeout.Equals(SleepTimeout.NeverSleep) == false) {
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}
}
