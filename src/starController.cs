/*
 * Keeps this transform on followObject's position every frame and fades its first child in or out
 * over 0.5 seconds with iTween. setFollowPoint reparents the follow point under another object and
 * sets it 1.25939 units along local x, with the side chosen by mode.
 */
using UnityEngine;

public class starController : MonoBehaviour
{

    public Transform followObject;
    GameObject _star;
    /// <summary>
    /// Both colours are white and differ only in alpha, so a tween also turns a tinted star white.
    /// </summary>
    Color _alpha1 = new Color(1, 1, 1, 1);
    Color _alpha0 = new Color(1, 1, 1, 0);

    // Start is called before the first frame update
    void Start()
    {
        _star = transform.GetChild(0).gameObject;
    }

    void Update()
    {
        transform.position = followObject.position;
    }

    public void bringItUp()
    {
        iTween.ColorTo(_star, iTween.Hash("color", _alpha1, "time", .5f));
    }

    public void bringItDown()
    {
        iTween.ColorTo(_star, iTween.Hash("color", _alpha0, "time", .5f));
    }

    public void setFollowPoint(bool mode, GameObject parent)
    {
        followObject.transform.SetParent(parent.transform);
        if (mode)
        {
            // true places the point on the negative x side, false on the positive side.
            followObject.localPosition = new Vector3(-1.25939f, 0, 0);
        }
        else
        {
            followObject.localPosition = new Vector3(1.25939f, 0, 0);
        }
    }
}
