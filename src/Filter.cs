/*
 * Wraps one deck filter behind a UI button. Awake builds the DeckFilterBase subclass for the
 * inspector-chosen type. Start registers it, disabled, with the deck editor, but only once the
 * splash screen has started. Each Click moves it through its values and then back to disabled.
 * While enabled, the label shows the localized textValues entry at the filter's index; while
 * disabled, it shows disabledText in disableColor. OnDestroy removes the filter from the editor it
 * was added to.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Filter : MonoBehaviour
{
    public enum FilterType
    {
        rarity = 0,
        movement,
        type,
        isNew,
        category
    }

    public TextMeshProUGUI text;
    public Color disableColor = Color.white;

    public FilterType type;

    public string disabledText;
    public string[] textValues;

    /// <summary>
    /// Created in Awake, so it exists before any Start reads the filter property; it stays null for
    /// a type value outside the enum.
    /// </summary>
    private DeckFilterBase mFilter;

    private DeckEditorController mEditor;

    private void Awake()
    {
        switch (type)
        {
            case FilterType.rarity:
                {
                    mFilter = new DeckFilterRarity();
                }
                break;
            case FilterType.movement:
                {
                    mFilter = new DeckFilterMovement();
                }
                break;
            case FilterType.type:
                {
                    mFilter = new DeckFilterType();
                }
                break;
            case FilterType.isNew:
                {
                    mFilter = new DeckFilterNew();
                }
                break;
            case FilterType.category:
                {                   
                    // The category filter carries an event filter, and the player's ongoing event
                    // lends it boosted units only when such an event exists.
                    mFilter = new DeckFilterCategory();
                    (mFilter as DeckFilterCategory).eventFilter = new DeckFilterEvent();

                    if (Engine.Instance.playerController.ongoingEvent != null)
                    {
                        (mFilter as DeckFilterCategory).eventFilter.boostedUnits = Engine.Instance.playerController.ongoingEvent.boostedUnits;
                    }

                    // Shifts the configured labels up one slot so that index 0 holds the event
                    // category key; for example, textValues {a, b} becomes {category_event, a, b}.
                    string[] fixedArray = new string[textValues.Length + 1];
                    textValues.CopyTo(fixedArray, 1);
                    fixedArray[0] = "category_event";

                    textValues = fixedArray;
                }
                break;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
            // Otherwise mEditor stays null, which skips registration here and removal in
            // OnDestroy.
            mEditor = Engine.Instance.deckEditorController;
        }

        if (mFilter != null && mEditor != null)
        {
            // Registered disabled so the filter starts off until it is clicked.
            mFilter.enable = false;
            mEditor.AddFilter(mFilter);            
        }

        UpdateFilter();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnDestroy()
    {
        if (mEditor != null)
        {
            mEditor.RemoveFilter(mFilter);
        }
    }

    public DeckFilterBase filter
    {
        get
        {
            return mFilter;
        }
    }

    private void UpdateFilter()
    {
        if (mFilter != null)
        {
            if (mFilter.enable)
            {
                // Click keeps index below valuesCount, so textValues needs at least valuesCount
                // entries.
                text.text = Localization.getLocalization(textValues[mFilter.index]);

                text.color = Color.white;
            }
            else
            {
                text.text = Localization.getLocalization(disabledText);

                text.color = disableColor;
            }
        }
    }

    public void Click()
    {
        if (mFilter != null)
        {            
            if (mFilter.enable)
            {
                // After Reset the index is 0, so with valuesCount 3 successive clicks give off, 0,
                // 1, 2, then off again.
                if (mFilter.index + 1 >= mFilter.valuesCount)
                {
                    Reset();
                }
                else
                {
                    mFilter.index++;
                }                
            }
            else
            {
                mFilter.enable = true;
            }

            UpdateFilter();
        }        
    }

    public void Reset()
    {
        if (mFilter != null)
        {
            // The index is cleared before disabling so the next Click enables at the first value.
            mFilter.index = 0;
            mFilter.enable = false;

            UpdateFilter();
        }
    }
}
