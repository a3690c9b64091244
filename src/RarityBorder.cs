/*
 * Maps an integer rarity to hexagon art loaded through Resources.Load: a ring sprite, a filled hex
 * sprite or a material. The ring lookup is 1-based (1 common through 4 epic). The full sprite and
 * material lookups are 0-based (0 common through 3 epic). Any value outside a lookup's range falls
 * back to that lookup's common asset.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class RarityBorder {
	public static Sprite getRarityBorder (int rarity) 
    {
		Sprite sprite;
		// 1-based: for example, rarity 3 loads the rare ring, while 0 reaches the else branch and
		// gets common.
		if (rarity == 1) {
			sprite = Resources.Load<Sprite> ("2DUnits/Hexagons/img_hexring_common");
		} else if (rarity == 2) {
			sprite = Resources.Load<Sprite> ("2DUnits/Hexagons/img_hexring_uncommon");
		} else if (rarity == 3) {
			sprite = Resources.Load<Sprite> ("2DUnits/Hexagons/img_hexring_rare");
		} else if (rarity == 4) {
			sprite = Resources.Load<Sprite> ("2DUnits/Hexagons/img_hexring_epic");
		} else {
			sprite = Resources.Load<Sprite> ("2DUnits/Hexagons/img_hexring_common");
		}
		return sprite;
	}

    public static Sprite getFullBorder(int rarity) 
    {
        Sprite sprite;
        // 0-based, one lower than getRarityBorder: here 3 is epic, while 3 there is rare.
        if (rarity == 0) {
            sprite = Resources.Load<Sprite> ("2DUnits/Hexagons/img_hex_common");
        } else if (rarity == 1) {
            sprite = Resources.Load<Sprite> ("2DUnits/Hexagons/img_hex_uncommon");
        } else if (rarity == 2) {
            sprite = Resources.Load<Sprite> ("2DUnits/Hexagons/img_hex_rare");
        } else if (rarity == 3) {
            sprite = Resources.Load<Sprite> ("2DUnits/Hexagons/img_hex_epic");
        } else {
            sprite = Resources.Load<Sprite> ("2DUnits/Hexagons/img_hex_common");
        }
        return sprite;
    }

    public static Material GetRarityMaterial(int rarity)
    {
        Material material;
        // Same 0-based scheme as getFullBorder; for example, 5 or -1 load the common material.
        if (rarity == 0)
        {
            material = Resources.Load<Material>("2DUnits/Hexagons/hexagon_common");
        }
        else if (rarity == 1)
        {
            material = Resources.Load<Material>("2DUnits/Hexagons/hexagon_uncommon");
        }
        else if (rarity == 2)
        {
            material = Resources.Load<Material>("2DUnits/Hexagons/hexagon_rare");
        }
        else if (rarity == 3)
        {
            material = Resources.Load<Material>("2DUnits/Hexagons/hexagon_epic");
        }
        else
        {
            material = Resources.Load<Material>("2DUnits/Hexagons/hexagon_common");
        }
        return material;
    }
}
