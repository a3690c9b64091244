using UnityEngine;

/// <summary>
/// Called from an animation event to close the linked dialog when its animation ends.
/// </summary>
public class VsScreenAnimEnd : MonoBehaviour
{
    public DialogBase dialog;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void AnimationEnd()
    {
        dialog.close();
    }
}
