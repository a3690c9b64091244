/*
 * Shows one ability offer. setOffer stores the offer in the base class, fills the price tag, and
 * reads the title and body text from localization keys built from the product id; buy raises the
 * base purchase event with the stored offer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AbilityShopItem : ShopItem {
    public PriceTagHelper priceTag;
    public Image bg;
    public TextMeshProUGUI title;
    public TextMeshProUGUI content;


    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    public void buy() {
        fireBuyOffer();
    }

    public override void setOffer(OfferConfig aOffer) {
        base.setOffer(aOffer);
        priceTag.setPrice(aOffer);
        title.text = Localization.getLocalization("product_" + aOffer.productId);
        content.text = Localization.getLocalization("product_" + aOffer.productId + "_content");
    }
}
