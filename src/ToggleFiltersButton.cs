/*
 * Slides the filter panel between two anchored x positions, 62 when shown and -565 when pushed
 * aside; Start puts it in the shown position and each toggle call flips it.
 */
using UnityEngine;

public class ToggleFiltersButton : MonoBehaviour
{
    public GameObject filterPanel;
    private RectTransform filtersRect;

    private bool toggled = false;

    // Start is called before the first frame update
    void Start()
    {
        if (filterPanel)
        {
            filtersRect = filterPanel.GetComponent<RectTransform>();
        }
        setToggle(true);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void toggle()
    {
        setToggle(!toggled);
    }

    private void setToggle(bool aToggled)
    {
        toggled = aToggled;

        // Without a filter panel assigned, only the flag flips.
        if (filtersRect)
        {
            Vector3 pos = filtersRect.anchoredPosition;

            if (toggled)
            {
                pos.x = 62f;
            }
            else
            {
                pos.x = -565f;
            }
            filtersRect.anchoredPosition = pos;
        }
    }

}
