using UnityEngine;

public class DeckBuilderHudHandler : MonoBehaviour {

    public FilterReset reset;

    // Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Resets filters every time the HUD is shown or hidden.
    /// </summary>
    public void setShow(bool show)
    {
        reset.Click();
        
        if (show)
        {
            this.transform.localPosition = Vector3.zero;
        }
        else
        {
            // Hiding moves the HUD 2000 units off to the side instead of deactivating it.
            this.transform.localPosition = new Vector3(2000,0,0);
        }
    }
}
