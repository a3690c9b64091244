using UnityEngine;

/// <summary>
/// A highlight glow that is shown under the focused tile or on a slot worth playing to.
/// </summary>
public class HilightHandler : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
