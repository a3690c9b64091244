/*
 * A slot in the deck or collection row that draws a background and a lock or magnifier icon by
 * mode, plus small special and type icons for its unit. Deck slots keep a background in every
 * mode, shrunk to 0.7 unless selected, while collection slots show one only when selected.
 */
using UnityEngine;

public class EditorSlot : Slot {

	public enum Mode
	{
		normal,
		locked,
		selected,
		selectedWithIcon
	}

	public GameObject background;
	
	public GameObject icon;
	

	public Sprite bgDefault;
	public Sprite bgSelected;
	
	public Sprite iconLock;
	public Sprite iconMagnifier;

	private SpriteRenderer bgRenderer;
	private SpriteRenderer iconRenderer;


    public SpriteRenderer icon_special;
    public SpriteRenderer icon_type;


    public Sprite[] special_icons;
    public Sprite[] rarity_icons;
    public Sprite[] type_icons;


	// Use this for initialization
	void Awake ()
	{
		// Cached in Awake so setMode works even if called before Start.
		bgRenderer = background.GetComponent<SpriteRenderer>();
		iconRenderer = icon.GetComponent<SpriteRenderer>();
	}

	void Start () 
	{
		
	}
	
	private Mode mCurMode;

	public void setMode(Mode mode)
	{
        mCurMode = mode;

        // type comes from the Slot base class and is set by whoever lays the slot, so it must be
        // set before setMode is called.
        if (type == SlotType.Deck)
        {
		    switch(mode)
		    {
                case Mode.normal: 
			        icon.SetActive(false);
                    bgRenderer.sprite = bgDefault;
                    this.background.transform.localScale = Vector3.one * 0.7f;
			        break;
                case Mode.locked: 
			        icon.SetActive(true);
			        iconRenderer.sprite = iconLock;
			        // The lock draws beneath other sprites at order -99. The magnifier draws on
			        // top at 10000 and sits 0.25 lower and 0.1 along -z.
			        iconRenderer.sortingOrder = -99;
                    icon.transform.localPosition = new Vector3(0,0,0);
			        bgRenderer.sprite = bgDefault;
            	    this.background.transform.localScale = Vector3.one * 0.7f;
			        break;
                case Mode.selected:
			        icon.SetActive(false);
			        bgRenderer.sprite = bgSelected;
            	    this.background.transform.localScale = Vector3.one;
			        break;
                case Mode.selectedWithIcon:
			        icon.SetActive(true);
			        iconRenderer.sprite = iconMagnifier;
			        iconRenderer.sortingOrder = 10000;
                    icon.transform.localPosition = new Vector3(0,-0.25f,-0.1f);
			        bgRenderer.sprite = bgSelected;
            	    this.background.transform.localScale = Vector3.one;
			        break;

            }
        }
        else
        {
            switch (mode)
            {
                case Mode.normal:
                    icon.SetActive(false);
                    // Collection slots in normal and locked modes show nothing but the tile, so
                    // their lock state isn't drawn.
                    background.SetActive(false);
                    break;
                case Mode.locked:
                    icon.SetActive(false);
                    background.SetActive(false);
                    break;
                case Mode.selected:
                    icon.SetActive(false);
                    background.SetActive(true);
                    bgRenderer.sprite = bgSelected;
                    this.background.transform.localScale = Vector3.one;
                    break;
                case Mode.selectedWithIcon:
                    icon.SetActive(true);
                    iconRenderer.sprite = iconMagnifier;
                    iconRenderer.sortingOrder = 10000;
                    icon.transform.localPosition = new Vector3(0, -0.25f, -0.1f);
                    background.SetActive(true);
                    bgRenderer.sprite = bgSelected;
                    this.background.transform.localScale = Vector3.one;
                    break;

            }
        }
	}
    public void hideInfo()
    {
        setShowInfo(false);
    }
    public void showInfo()
    {
        setShowInfo(true);
    }
    /// <summary>
    /// Only the special and type icons are toggled; the background and mode icon are left alone.
    /// </summary>
    public void setShowInfo(bool enabled)
    {
        icon_special.gameObject.SetActive(enabled);
        icon_type.gameObject.SetActive(enabled);

    }


    public void setinfo(UnitTile unit)
    {
        // A null unit leaves the icons as they were.
        if(unit == null)
        {
            return;
        }

        // Values other than the listed special and type names keep the previous sprite, so a
        // reused slot can keep an earlier unit's icon.
        if(string.IsNullOrEmpty(unit.special) )
        {
            icon_special.sprite = special_icons[0];
        }
        else if("swimming".Equals(unit.special))
        {
            icon_special.sprite = special_icons[1];
        }
        else if("flying".Equals(unit.special))
        {
            icon_special.sprite = special_icons[2];
        }

        if("infantry".Equals(unit.type))
        {
            icon_type.sprite = type_icons[0];
        }
        else if("cavalry".Equals(unit.type))
        {
            icon_type.sprite = type_icons[1];
        }
        else if("ranged".Equals(unit.type))
        {
            icon_type.sprite = type_icons[2];
        }

    }
}
