/*
 * A single persistent instance keeps a stack of modal dialogs and a shared dimming panel that sits
 * behind whichever dialog is on top. createDialog loads a prefab from Resources by DialogType and
 * hands it to addDialog, which pushes it and activates it. When a dialog raises onClosed,
 * dialogClosed removes it and either activates the new top of the stack or fades the panel out.
 * Shared state is dialogStack, activeDialog and the single fadeCo coroutine. Back-button presses
 * and panel clicks are forwarded to the active dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityStandardAssets.CrossPlatformInput;

public class DialogSystem : MonoBehaviour {

	/// <summary>
	/// Raised with true when a dialog becomes active after none was, and with false when the stack
	/// empties or reset runs; setModality fires it only when the flag actually changes.
	/// </summary>
	public delegate void OnModalityChanged(bool activated);
	public event OnModalityChanged onModalityChanged;

	public GameObject modalityPanel;

	public string confirmPath;
	public string confirmPurchasePath;
	public string confirmPurchaseMissingPath;
	public string gameendPath;
	public string waitingPath;
	public string vsscreenPath;
	public string forfeitPath;
	public string ConnErrorPath;
	public string boosterOpenPath;
	public string openChestPath;
	public string rewardPath;
	public string nameChangePath;
	public string warningPath;
	public string tutorialPath;
	public string tutorialRewardsPath;

	/// <summary>
	/// The last element is the topmost dialog, and it is the one reactivated when the active dialog
	/// closes.
	/// </summary>
	private List<DialogBase> dialogStack = new List<DialogBase>();
	private bool mModalityActive = false;
	private Image modalityImg;
	private DialogBase activeDialog;
	/// <summary>
	/// Built once in Awake from the inspector strings; a type with no entry makes createDialog
	/// return null.
	/// </summary>
	private Dictionary<DialogType, string> pathList;
    private static object _lock = new object();
    private static DialogSystem m_instance;

	public static DialogSystem instance {
		get { return m_instance; }
	}

	public bool modalityActive {
		get { return mModalityActive; }
	}

	/// <summary>
	/// The first instance claims the singleton and survives scene loads; any later instance
	/// destroys its own GameObject. The path table is copied from the inspector fields here, so
	/// they must be set before Awake.
	/// </summary>
	private void Awake() {
        if (m_instance == null) {
            lock (_lock) {
                if (m_instance == null) {
                    m_instance = this;

                    DontDestroyOnLoad(this);

                    pathList = new Dictionary<DialogType, string>();

                    pathList[DialogType.confirm] = confirmPath;
                    pathList[DialogType.gameEnd] = gameendPath;
                    pathList[DialogType.versus] = vsscreenPath;
                    pathList[DialogType.waiting] = waitingPath;
                    pathList[DialogType.forfeit] = forfeitPath;
                    pathList[DialogType.connectionError] = ConnErrorPath;
                    pathList[DialogType.confirmPurchase] = confirmPurchasePath;
                    pathList[DialogType.confirmPurchaseMissing] = confirmPurchaseMissingPath;
                    pathList[DialogType.openBooster] = boosterOpenPath;
                    pathList[DialogType.reward] = rewardPath;
                    pathList[DialogType.nameChange] = nameChangePath;
                    pathList[DialogType.openChest] = openChestPath;
                    pathList[DialogType.warning] = warningPath;
                    pathList[DialogType.tutorial] = tutorialPath;
                    pathList[DialogType.tutorialRewards] = tutorialRewardsPath;

                    modalityImg = modalityPanel.GetComponent<Image>();

                } else {
                    Destroy(gameObject);
                }
            }
        } else {
            Destroy(gameObject);
        }  
	}

	void Start() {
		// Needs Engine.Instance to exist by Start; OnDestroy removes the handler only when
		// Engine.Instance is still non-null.
		Engine.Instance.platformInterface.backButtonPressOnDialog += onBackButtonPress;
	}

	void OnDestroy() {
        if (Engine.Instance != null) {
		    Engine.Instance.platformInterface.backButtonPressOnDialog -= onBackButtonPress;
        }
	}

	private void Update() {

	}

	/// <summary>
	/// A connection-error dialog quits the application instead of closing. Any other dialog is
	/// closed, which reaches dialogClosed through its onClosed event.
	/// </summary>
	public void onBackButtonPress() {
		if (activeDialog != null) {
            if (activeDialog.baseDetails.type == DialogType.connectionError){
                Application.Quit();
            } else {
		        activeDialog.close();
            }
		}
	}

	/// <summary>
	/// Unsubscribes each dialog before destroying it, so dialogClosed never runs for these and no
	/// other dialog is reactivated; the panel then fades out over 0.3 seconds.
	/// </summary>
	public void reset() {
		for(int i= dialogStack.Count - 1; i >= 0; i--) {
			DialogBase dialog = dialogStack[i];
			dialog.onClosed -= dialogClosed; 
			dialog.onOpacityChanged -= setModalityOpacity; 

			dialogStack.Remove(dialog);

			Destroy(dialog.gameObject);
		}

		setModality(false);
		setModalityOpacity(0f, 0.3f);
	}

	private void setModality(bool enabled) {
		if(enabled != mModalityActive) {
			mModalityActive = enabled;
			if(onModalityChanged != null) onModalityChanged(enabled);
		}
	}

	/// <summary>
	/// If the prefab has no DialogBase, the object is still instantiated but is never added to the
	/// stack, and null is returned.
	/// </summary>
	public DialogBase createDialog(DialogBaseDetails details) {
		if(pathList.ContainsKey(details.type) == false) {
			return null;
		}

		GameObject prefab = (GameObject)Resources.Load(pathList[details.type]);
		GameObject dialogObject = Instantiate(prefab);

		DialogBase dlg = dialogObject.GetComponent<DialogBase>();

		if(dlg != null) {
			dlg.setDetails(details);
			addDialog(dlg);
		}

		return dlg;
	}

	/// <summary>
	/// At most one fade runs at a time; a new fade stops the old one, and the next starts from
	/// whatever alpha the panel had reached.
	/// </summary>
	private Coroutine fadeCo = null;

	/// <summary>
	/// Parents the dialog under this object while keeping its local layout, then pushes it and
	/// activates it at once, so a newly added dialog always takes focus over the current one.
	/// </summary>
	public void addDialog(DialogBase dialog) {
		if(dialog != null) {

			dialog.transform.SetParent(transform, false);  //no worldPositionStays

			dialog.initialize();
			dialogStack.Add(dialog);

			dialog.onClosed += dialogClosed;
			dialog.onOpacityChanged += setModalityOpacity;

			activateDialog(dialog);
		}
	}

	/// <summary>
	/// Closing a dialog that is not on top only removes it. When the active dialog closes, the next
	/// top takes over; if the stack is empty, the panel fades out over the closed dialog's fadeTime
	/// and unused Resources assets are unloaded.
	/// </summary>
	private void dialogClosed(DialogBase dialog) {
        Debug.Log("---------------dialogClosed----------------");
		dialog.onClosed -= dialogClosed;
		dialog.onOpacityChanged -= setModalityOpacity;
		dialogStack.Remove(dialog);

		if(dialog == activeDialog) {
			activeDialog = null;

			if(dialogStack.Count > 0) {
				activateDialog(dialogStack[dialogStack.Count-1]);
			}
			else {
				setModality(false);
				setModalityOpacity(0f, dialog.baseDetails.fadeTime);
			
                Resources.UnloadUnusedAssets();
			}
		}

		Destroy(dialog.gameObject);
	}

	/// <summary>
	/// Moving the panel and then the dialog to the last sibling draws the panel over older dialogs
	/// and the new dialog over the panel.
	/// </summary>
	private void activateDialog(DialogBase dialog) {
		if(dialog != activeDialog) {
			activeDialog = dialog;
			modalityPanel.transform.SetAsLastSibling();
			dialog.transform.SetAsLastSibling();

			setModality(true);
			setModalityOpacity(dialog);
			dialog.show();
		}
	}

	public void modalityClick() {
		if(activeDialog != null) {
			activeDialog.modalityClicked();
		}
	}

	/// <summary>
	/// Opacity changes from dialogs that are not active are ignored.
	/// </summary>
	private void setModalityOpacity(DialogBase dialog) {
		if(dialog == activeDialog) {
			setModalityOpacity(dialog.baseDetails.opacity, dialog.baseDetails.fadeTime);
		}
	}

	private void setModalityOpacity(float opacity, float time) {
		if(fadeCo != null) {
			StopCoroutine(fadeCo);
			fadeCo = null;
		}
		fadeCo =  StartCoroutine(fadeModality(opacity, time));
	}

	/// <summary>
	/// t runs from 0 to 1 over the given number of seconds. For example, with time 0.5 at 60 fps
	/// each frame adds about 0.033, so the fade takes about 30 frames. The panel is switched on
	/// before fading in and switched off only after reaching zero.
	/// </summary>
	private IEnumerator fadeModality(float target, float time) {

		Color c = modalityImg.color;
		float start = c.a;
		float t = 0f;
		
		if(target > 0f) {
			modalityPanel.SetActive(true);
		}

		if(time > 0f) {

			while(t < 1f) {
			    t += Time.deltaTime / time;
				c.a = Mathf.Lerp(start, target, t);

				modalityImg.color = c;

				yield return null;
			}
		}

		// When time is 0 or less the loop is skipped, and the panel jumps straight to the target
		// alpha here.
		c.a = target;
		modalityImg.color = c;

		if(target <= 0f) {
			modalityPanel.SetActive(false);
		}

		yield return null;
	}


}
