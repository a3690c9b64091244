/*
 * Shows the selected unit as a preview tile with its level, localized name and special, rarity and
 * type icons. Start moves the preview tile into its slot and strips its Dragable and Collider so
 * it only displays. setTile then fills it from the deck editor controller by unit id.
 */
using UnityEngine;
using TMPro;

public class EditorSelectedInfo : MonoBehaviour {

    public Tile tile;
    public Slot slot;

	DeckEditorController deckController;

    public TextMeshPro text;
    public SpriteRenderer icon_special;
    public SpriteRenderer icon_rarity;
    public SpriteRenderer icon_type;


    public Sprite[] special_icons;
    public Sprite[] rarity_icons;
    public Sprite[] type_icons;

    // Use this for initialization
	void Start () {

		if (Engine.Instance.checkIfSplashscreenStarted()) 
		{
			deckController = Engine.Instance.deckEditorController;
		}

        tile.setNewParent(slot.transform);
        tile.disableGlowParticles();
        tile.setUiMode(Tile.UiMode.editorSelected);
        // Without these components the preview can't be picked up or hit by rays like the row
        // tiles.
        Destroy(tile.GetComponent<Dragable>());
        Destroy(tile.GetComponent<Collider>());

	}
	
	void OnDestroy ()
	{
		

	}


    public void setTile(Tile tile,bool force = false)
    {
        Debug.Log("------------------------------Editor--Selected--Info----------------------");

        Debug.Log(tile);
        if (tile == null)
        {
            this.setTile((string)null, force);
        }
        else
        {
            this.setTile(tile.tileId, force);
        }
    }



	private string selectedTileId;
	/// <summary>
	/// An empty or null id only clears the text; the preview tile and icons keep what they last
	/// showed.
	/// </summary>
	public void setTile(string tileId,bool force = false)
	{
        if(string.IsNullOrEmpty(tileId))
        {

            Debug.Log("------------------------------Editor--Selected--Info----------EMPTY-------------");

			text.text = string.Empty;
        }else
        {
            Debug.Log("------------------------------Editor--Selected--Info----------TILE-------------");
            // deckController is only set when the splash screen had started.
            UnitTile tileInfo = deckController.GetTileById(tileId);
            tile.setTile(tileInfo,true);
            tile.setUiMode(Tile.UiMode.editorSelected);
            tile.lookAtAnimated(new Vector3(0,-20,0),0);

            text.text = "Lv "+tileInfo.level + " " + Localization.getLocalization("unit_name_"+tileInfo.name);
            if(string.IsNullOrEmpty(tileInfo.special) )
            {
                icon_special.sprite = special_icons[0];
            }
            else if("swimming".Equals(tileInfo.special))
            {
                icon_special.sprite = special_icons[1];
            }
            else if("flying".Equals(tileInfo.special))
            {
                icon_special.sprite = special_icons[2];
            }

            // Rarity counts from 1, so rarity 1 picks the first sprite.
            icon_rarity.sprite = rarity_icons[tileInfo.rarity - 1];
             
            // A type or special outside the names checked leaves that icon's previous sprite.
            if("infantry".Equals(tileInfo.type))
            {
                icon_type.sprite = type_icons[0];
            }
            else if("cavalry".Equals(tileInfo.type))
            {
                icon_type.sprite = type_icons[1];
            }
            else if("ranged".Equals(tileInfo.type))
            {
                icon_type.sprite = type_icons[2];
            }
        }
        
        selectedTileId = tileId;
	}
}
