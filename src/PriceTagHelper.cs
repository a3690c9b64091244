using UnityEngine;
using TMPro;

/// <summary>
/// Shows a price: the amount and the icon of its currency.
/// </summary>
public class PriceTagHelper : MonoBehaviour
{
    public TextMeshProUGUI price;

    /// <summary>
    /// One icon per currency, each named like its currency ("coins", "qual", "abilityPoints",
    /// "ctCom", "ctUnc", "ctRare", "ctEpic", "euros"); only the price's own is shown.
    /// </summary>
    public GameObject[] icons;

    public void setPrice(OfferConfig offer)
    {
        string currency;
        uint amount = ShopController.getPrice(offer, out currency);
        show(currency == "euros" ? offer.euros + "€" : amount.ToString(), currency);
    }

    public void setPrice(int amount, priceType type)
    {
        show(amount.ToString(), type.ToString());
    }

    private void show(string text, string currency)
    {
        if (price != null)
        {
            price.text = text;
        }
        if (icons != null)
        {
            foreach (GameObject icon in icons)
            {
                if (icon != null)
                {
                    icon.SetActive(icon.name == currency);
                }
            }
        }
    }
}
