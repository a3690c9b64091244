/*
 * Base class for shop entries. Assigning the offer property goes through the virtual setOffer, so
 * subclasses refresh their UI, and fireBuyOffer hands the stored offer to any onBuyOffer
 * subscribers.
 */
using UnityEngine;

public class ShopItem : MonoBehaviour {
    public GameObject container;

    public delegate void OnBuyOffer(OfferConfig offer);
    public event OnBuyOffer onBuyOffer;

    private OfferConfig mOffer;
    public OfferConfig offer {
        get { return mOffer; }
        set { this.setOffer(value); }
    }

    public virtual void setOffer(OfferConfig aOffer) {
        this.mOffer = aOffer;
    }

    /// <summary>
    /// With no subscribers the event is null, so the null check makes buying a no-op instead of
    /// throwing.
    /// </summary>
    protected void fireBuyOffer() {
        if (onBuyOffer != null) {
            onBuyOffer(this.mOffer);
        }
    }
}
