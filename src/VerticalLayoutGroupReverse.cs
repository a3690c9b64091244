using UnityEngine;

/// <summary>
/// Stacks the children from the bottom up, the last child lowest, spacing apart, like a chat whose
/// newest line is at the bottom. Runs each frame, so a changed spacing shows at once.
/// </summary>
public class VerticalLayoutGroupReverse : MonoBehaviour
{
    public float spacing;

    void LateUpdate()
    {
        float y = 0f;
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            RectTransform child = transform.GetChild(i).GetComponent<RectTransform>();
            if (child == null || !child.gameObject.activeSelf)
            {
                continue;
            }
            child.anchoredPosition = new Vector2(child.anchoredPosition.x, y);
            y += child.sizeDelta.y + spacing;
        }
    }
}
