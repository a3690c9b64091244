/*
 * A persistent single instance queues basic toasts and shows them one at a time.
 * createAndShowBasicToast instantiates a toast and appends it. showloop, started in Start, checks
 * the queue every frame, takes the oldest toast, shows it, waits for its duration plus showTime,
 * hides it, and waits hideTime before the next.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class IngameToastSystem : MonoBehaviour {

	public string toastBasicPath;
	public Transform container;

    private static object _lock = new object();
    private static IngameToastSystem m_instance;
	private System.Collections.Generic.List<IngameToastBasic> toastStack = new System.Collections.Generic.List<IngameToastBasic>();
	
	public static IngameToastSystem instance {
		get { return m_instance; }
	}

	/// <summary>
	/// Only the first instance survives scene loads; later instances destroy their own GameObject.
	/// </summary>
	private void Awake() {
        if (m_instance == null) {
            lock (_lock) {
                if (m_instance == null) {
                    m_instance = this;
                    DontDestroyOnLoad(this);
                }  
                else {
                    Destroy(gameObject);
                }
            }
        } else {
            Destroy(gameObject);
        }
	}

	private void Start() {
		StartCoroutine(showloop());
	}

	private IEnumerator showloop() {
        while(true) {
            if(toastStack.Count > 0) {
                IngameToastBasic toast = toastStack[0];
                toastStack.RemoveAt(0);

                toast.show();
                yield return new WaitForSeconds(toast.duration + toast.showTime);
                toast.hideAndDestroy();
                yield return new WaitForSeconds(toast.hideTime);
            }
            yield return null;
        }

	}

	/// <summary>
	/// The toast exists at once, but it appears only when the loop reaches it. It keeps its world
	/// position when parented, then is placed 250 units above its anchor.
	/// </summary>
	public void createAndShowBasicToast(string text, toastIconType icon, float time = 5f) {
		GameObject prefabObj = (GameObject)Resources.Load(toastBasicPath);
		GameObject toastObject = Instantiate(prefabObj);

		IngameToastBasic toast = toastObject.GetComponent<IngameToastBasic>();
		RectTransform toastRect = toastObject.GetComponent<RectTransform>();

		toast.text = text;
		toast.iconType = icon;
		toast.duration = time;

		toastRect.SetParent(container, true); 
		toastRect.anchoredPosition = new Vector2(0f, 250f); 
		toastStack.Add(toast);
	}
}
