/*
 * Renders a unit as a small hex tile made of a background border sprite chosen by rarity, the
 * unit's picture and six power numbers. setUnit fills all of it from a UnitTile, or clears the
 * picture for null. Every change to the rarity or to the rarity-colors flag reselects the
 * background through updateChipColor. mRarity is stored 1-based, and updateRarity can shift a
 * 0-based value up by one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SimpleUiTile : MonoBehaviour {
    public string sacrificeId;
    public Image bg;
    public Image unitImg;
    public GameObject powersContainer;
    public TextMeshProUGUI nw;
    public TextMeshProUGUI n;
    public TextMeshProUGUI ne;
    public TextMeshProUGUI se;
    public TextMeshProUGUI s;
    public TextMeshProUGUI sw;
    /// <summary>
    /// mFullTile matters only while mUseRarityColors is true, and it takes effect on the next
    /// updateChipColor call because setUseFullTile does not redraw.
    /// </summary>
    bool mUseRarityColors = false;
    bool mFullTile = false;
    private bool mShowNumbers = true;
    /// <summary>
    /// 1-based rarity; 1 is also the value restored when the unit is cleared.
    /// </summary>
    private int mRarity = 1;

	private void Awake()
	{
        // Picks the initial ring background before any unit is set.
        setUseRarityColors(false);
	}

	// Use this for initialization
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
        
	}

    public bool showNumbers
    {
        set
        {
            setShowNumbers(value);
        }
        get
        {
            return mShowNumbers;
        }
        
    }

    public bool useRarityColors
    {
        set
        {
            setUseRarityColors(value);
        }
        get
        {
            return mUseRarityColors;
        }
    }

    public bool useFullTile
    {
        set
        {
            setUseFullTile(value);
        }
        get
        {
            return mFullTile;
        }
    }

    public void setShowNumbers(bool show)
    {
        mShowNumbers = show;
        powersContainer.SetActive(mShowNumbers);
    }

    public void setUseRarityColors(bool use) {
        mUseRarityColors = use;

        updateChipColor();
    }

    public void setUseFullTile(bool use)
    {
        mFullTile = use;
    }

    public void setUnit(UnitTile unit) {
        if (unit != null) {
            // Stored first so that the updateChipColor call at the end draws this unit's border.
            mRarity = (int)unit.rarity;
            setTile(unit.name, unit.special);
            powersContainer.SetActive(mShowNumbers);
            UnitPowers powers = unit.power;
            nw.text = powers.nw.ToString();
            n.text = powers.n.ToString();
            ne.text = powers.ne.ToString();
            se.text = powers.se.ToString();
            s.text = powers.s.ToString();
            sw.text = powers.sw.ToString();
        } else {
            unitImg.sprite = null;
            unitImg.color = Color.clear;
            powersContainer.SetActive(false);
            mRarity = 1;
        }
        updateChipColor();
    }

    public void setTile(string tileName, string special = null) {
        // Looks up a sprite named after the unit. If it is missing, no special gets the land
        // default, swimming gets the water default and flying gets the air default. Any other
        // special leaves the sprite null.
        Sprite sprite = Resources.Load<Sprite> ("2DUnits/" + tileName);
        if (sprite == null) {
            if (string.IsNullOrEmpty(special))
            {
                sprite = Resources.Load<Sprite>("2DUnits/default_land");
            }
            else if (special.Equals("swimming"))
            {
                sprite = Resources.Load<Sprite>("2DUnits/default_water");
            }
            else if (special.Equals("flying"))
            {
                sprite = Resources.Load<Sprite>("2DUnits/default_air");
            }
        }
        // Unity treats a null or destroyed Object as false here, so a missing sprite leaves the
        // image transparent.
        if (sprite)
        {
            unitImg.sprite = sprite;
            unitImg.color = Color.white;
        }
        else
        {
            unitImg.sprite = null;
            unitImg.color = Color.clear;
        }
    }

    private void updateChipColor() {
        if (mUseRarityColors) {
            // mRarity is 1-based while getFullBorder is 0-based, so subtracting 1 matches it;
            // getRarityBorder takes the 1-based rarity.
            bg.sprite = mFullTile ? RarityBorder.getFullBorder (mRarity - 1) : RarityBorder.getRarityBorder (mRarity);
        } else {
            // With rarity colors off, mFullTile is ignored and the ring sprite is used.
            bg.sprite = RarityBorder.getRarityBorder (mRarity);
        }
    }

    public void updateRarity(uint rarity, bool offset=false) {
        // offset converts a 0-based rarity: for example, updateRarity(2, true) stores 3, which
        // getRarityBorder shows as rare.
        mRarity = (int)(offset ? rarity + 1 : rarity);

        updateChipColor();
    }
}
