/*
 * Drives a reset-all-filters button. It listens to each listed filter's onFilterChanged event and
 * shows a localized reset label in white while any filter is enabled. Otherwise it shows a
 * no-filters label in disableColor. A click resets every filter. Subscriptions made in Start are
 * removed again in OnDestroy.
 */
using UnityEngine;
using TMPro;

public class FilterReset : MonoBehaviour
{
    public TextMeshProUGUI text;

    public Filter[] filters;

    public Color disableColor = Color.white;

    private bool mEnabled;

    private Sprite disableSprite;

    // Start is called before the first frame update
    void Start()
    {
        if (filters != null)
        {
            for (int i = 0; i < filters.Length; i++)
            {
                // The filter object is created in Filter's Awake, which Unity runs before any
                // Start for objects active at load.
                if (filters[i] != null && filters[i].filter != null)
                {
                    filters[i].filter.onFilterChanged += CheckFilterEnable;
                }
            }
        }

        // Run once directly so the label is right before any filter raises its event.
        CheckFilterEnable();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnDestroy()
    {
        if (filters != null)
        {
            for (int i = 0; i < filters.Length; i++)
            {
                if (filters[i] != null && filters[i].filter != null)
                {
                    filters[i].filter.onFilterChanged -= CheckFilterEnable;
                }
            }
        }
    }

    private void CheckFilterEnable()
    {
        // Recomputed from scratch on each call, so the result is true exactly when at least one
        // filter is enabled.
        mEnabled = false;

        if (filters != null)
        {
            for (int i = 0; i < filters.Length; i++)
            {
                if (filters[i].filter != null && filters[i].filter.enable)
                {
                    mEnabled = true;
                }
            }
        }

        if (mEnabled)
        {
            text.text = Localization.getLocalization("filter_reset");
            text.color = Color.white;
        }
        else
        {
            text.text = Localization.getLocalization("filter_noFilters");
            text.color = disableColor;
        }
    }

    public void Click()
    {
        // Does nothing while no filter is enabled; each Filter.Reset refreshes its own label, and
        // the recheck below refreshes this one.
        if (mEnabled && filters != null)
        {
            for (int i = 0; i < filters.Length; i++)
            {
                filters[i].Reset();
            }

            CheckFilterEnable();
        }
    }
}
