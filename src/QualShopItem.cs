/*
 * Shows a currency offer as a picture, a euro price and a quantity. The sprite comes from matching
 * the offer's special id, or else its product id, against a fixed list; buy passes the stored
 * offer on through the base event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QualShopItem : ShopItem {

    private static string[] id2index = {
        "qual1",
        "qual2",
        "qual3",
        "qual4",
        "qual5",
        "qual6"
    };

    public Image img;
    public TextMeshProUGUI content;
    public TextMeshProUGUI price;
    public Sprite[] imgs;


    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    public void buy() {
        fireBuyOffer();
    }

    private int indexFor(string id) {
        for (int i = 0; i < id2index.Length; i++) {
            if (id == id2index[i]) {
                return i;
            }
        }
        return 0;
    }

    public override void setOffer(OfferConfig aOffer) {
        base.setOffer(aOffer);

        // A non-null specialId takes precedence over productId; any unmatched id uses imgs[0], so
        // imgs needs six entries to cover every listed id.
        int index = indexFor(aOffer.specialId == null ? aOffer.productId : aOffer.specialId);

        img.sprite = imgs[index];
        Debug.Log(aOffer);
        Debug.Log(aOffer.euros);
        // Both labels are built by string concatenation: the euro amount followed by the euro
        // sign, and the quantity as plain text.
        price.text = string.Empty+aOffer.euros+"€";
        content.text = string.Empty + aOffer.quantity;
    }
}
