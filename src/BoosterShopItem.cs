/*
 * Shows a booster offer. The product id picks a background and a picture from two parallel sprite
 * arrays, and the price and localized text are filled the same way as other shop items; buy passes
 * the stored offer on through the base event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BoosterShopItem : ShopItem {
    /// <summary>
    /// Each id's position in this list is its sprite index into bgs and imgs, so reordering the
    /// list changes which artwork each booster shows.
    /// </summary>
    private static string[] id2index = {
        "comBooster",
        "uncBooster",
        "rareBooster",
        "epicBooster"
    };

    public PriceTagHelper priceTag;
    public Image img;
    public Image bg;
    public TextMeshProUGUI title;
    public TextMeshProUGUI content;

    public Sprite[] bgs;
    public Sprite[] imgs;


    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void buy() {
        fireBuyOffer();
    }

    private int indexFor(string id) {
        for (int i = 0; i < id2index.Length; i ++) {
            if (id == id2index[i]) {
                return i;
            }
        }
        // An unknown product id falls back to index 0, so it shows the first booster's artwork
        // instead of throwing.
        return 0;
    }

    public override void setOffer(OfferConfig aOffer) {
        base.setOffer(aOffer);

        int index = indexFor(aOffer.productId);

        // Both bgs and imgs need at least four entries, or a matching id beyond their length
        // throws.
        bg.sprite = bgs[index];
        img.sprite = imgs[index];
        priceTag.setPrice(aOffer);
        title.text = Localization.getLocalization("product_" + aOffer.productId);
        content.text = Localization.getLocalization("product_" + aOffer.productId + "_content");
    }
}
