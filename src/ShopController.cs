using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the offers of the chosen shop page, tells what an offer costs and what the player is
/// missing, and buys through the server with the player's currencies. Missing coins or ability
/// points are bought first with qual, at the rates of the config's costs. There is no store in
/// this client: an offer priced in money is sent without a receipt and the server answers unpaid.
/// </summary>
public class ShopController : MonoBehaviour
{
    public delegate void OnPurchaseSuccess(OfferConfig offer, Product product);
    public event OnPurchaseSuccess onPurchaseSuccess;

    public delegate void OnPurchaseFailed(OfferConfig offer, string cause);
    public event OnPurchaseFailed onPurchaseFailed;

    /// <summary>
    /// One buyProduct request: a product, its price and the currency it is paid in.
    /// </summary>
    private class Purchase
    {
        public string productId;
        public uint price;
        public string currency;
    }

    private ShopOfferType mOfferType;

    /// <summary>
    /// The offer being bought (null when only missing currency is bought) and the requests still
    /// to answer; the first one is sent, the next goes out once it succeeds.
    /// </summary>
    private OfferConfig mOffer;
    private List<Purchase> mPending = new List<Purchase>();

    void Start()
    {
        ServerMessagePurchaseSuccessful.onMessage += purchaseSuccessful;
        ServerMessagePurchaseFailed.onMessage += purchaseFailed;
    }

    void OnDestroy()
    {
        ServerMessagePurchaseSuccessful.onMessage -= purchaseSuccessful;
        ServerMessagePurchaseFailed.onMessage -= purchaseFailed;
    }

    public void setOfferType(ShopOfferType type)
    {
        mOfferType = type;
    }

    /// <summary>
    /// The config's offers of the current offer type; empty before a config is there.
    /// </summary>
    public List<OfferConfig> getOffers()
    {
        ServerMessageGameConfig config = Engine.Instance.connection.config;
        OfferConfig[] offers = null;
        if (config != null && config.offers != null)
        {
            switch (mOfferType)
            {
                case ShopOfferType.boosters:
                    offers = config.offers.boosters;
                    break;
                case ShopOfferType.abilities:
                    offers = config.offers.abilities;
                    break;
                case ShopOfferType.qual:
                    offers = config.offers.qual;
                    break;
            }
        }
        return offers == null ? new List<OfferConfig>() : new List<OfferConfig>(offers);
    }

    /// <summary>
    /// The offer's price and its currency: "coins", "abilityPoints", a chest token ("ctCom",
    /// "ctUnc", "ctRare", "ctEpic"), "euros" for money (the amount is then 0, see offer.euros), or
    /// null for a free offer.
    /// </summary>
    public static uint getPrice(OfferConfig offer, out string currency)
    {
        currency = null;
        uint price = 0;
        if (offer.coins > 0) { currency = "coins"; price = offer.coins; }
        else if (offer.abilityPoints > 0) { currency = "abilityPoints"; price = offer.abilityPoints; }
        else if (offer.ctCom > 0) { currency = "ctCom"; price = offer.ctCom; }
        else if (offer.ctUnc > 0) { currency = "ctUnc"; price = offer.ctUnc; }
        else if (offer.ctRare > 0) { currency = "ctRare"; price = offer.ctRare; }
        else if (offer.ctEpic > 0) { currency = "ctEpic"; price = offer.ctEpic; }
        else if (offer.euros > 0) { currency = "euros"; }
        return price;
    }

    /// <summary>
    /// How much of currency the player holds; money counts as always there, the store would ask.
    /// </summary>
    private uint getBalance(string currency)
    {
        PlayerController player = Engine.Instance.playerController;
        ChestTokens tokens = player.chestTokens ?? new ChestTokens();
        switch (currency)
        {
            case "coins": return player.coins;
            case "abilityPoints": return player.abilityPoints;
            case "qual": return player.quals;
            case "ctCom": return tokens.ctCom;
            case "ctUnc": return tokens.ctUnc;
            case "ctRare": return tokens.ctRare;
            case "ctEpic": return tokens.ctEpic;
            default: return uint.MaxValue;
        }
    }

    public bool canAfford(OfferConfig offer)
    {
        string currency;
        uint price = getPrice(offer, out currency);
        return getBalance(currency) >= price;
    }

    public MissingCurrency getMissing(OfferConfig offer)
    {
        return getMissing(offer.coins, offer.abilityPoints);
    }

    /// <summary>
    /// What the player lacks of coins and ability points, and the qual that buys it. Without a
    /// rate in the config a shortfall cannot be bought and costs int.MaxValue qual.
    /// </summary>
    public MissingCurrency getMissing(uint coins, uint abilityPoints)
    {
        MissingCurrency missing = new MissingCurrency();
        missing.coins = (int)(coins > getBalance("coins") ? coins - getBalance("coins") : 0);
        missing.abilityPoints = (int)(abilityPoints > getBalance("abilityPoints") ? abilityPoints - getBalance("abilityPoints") : 0);

        CostsConfig costs = getCosts();
        long qual = qualFor(missing.coins, costs.coinsPerQual) + qualFor(missing.abilityPoints, costs.abilityPointsPerQual);
        missing.qualCost = (int)System.Math.Min(qual, int.MaxValue);
        return missing;
    }

    /// <summary>
    /// The config's rates; none (0) before a config is there.
    /// </summary>
    private static CostsConfig getCosts()
    {
        ServerMessageGameConfig config = Engine.Instance.connection.config;
        return config == null || config.costs == null ? new CostsConfig() : config.costs;
    }

    private static long qualFor(int amount, uint perQual)
    {
        if (amount <= 0)
        {
            return 0;
        }
        return perQual == 0 ? int.MaxValue : (amount + perQual - 1) / perQual;
    }

    public void purchaseProduct(OfferConfig offer)
    {
        List<Purchase> steps = new List<Purchase>();
        addOffer(steps, offer);
        startPurchase(offer, steps);
    }

    public void purchaseProductAndMissing(OfferConfig offer, MissingCurrency missing)
    {
        List<Purchase> steps = new List<Purchase>();
        addMissing(steps, missing);
        addOffer(steps, offer);
        startPurchase(offer, steps);
    }

    public void purchaseMissing(MissingCurrency missing)
    {
        List<Purchase> steps = new List<Purchase>();
        addMissing(steps, missing);
        startPurchase(null, steps);
    }

    private static void addOffer(List<Purchase> steps, OfferConfig offer)
    {
        Purchase p = new Purchase();
        p.productId = offer.productId;
        p.price = getPrice(offer, out p.currency);
        steps.Add(p);
    }

    /// <summary>
    /// The products "coins" and "abilityPoints" bought with qual; the server hands out the qual
    /// paid times the config's rate.
    /// </summary>
    private void addMissing(List<Purchase> steps, MissingCurrency missing)
    {
        CostsConfig costs = getCosts();
        if (missing.coins > 0)
        {
            steps.Add(new Purchase { productId = "coins", currency = "qual", price = (uint)System.Math.Min(qualFor(missing.coins, costs.coinsPerQual), uint.MaxValue) });
        }
        if (missing.abilityPoints > 0)
        {
            steps.Add(new Purchase { productId = "abilityPoints", currency = "qual", price = (uint)System.Math.Min(qualFor(missing.abilityPoints, costs.abilityPointsPerQual), uint.MaxValue) });
        }
    }

    /// <summary>
    /// A new purchase replaces one still waiting for its answer. No connection or nothing to buy fail
    /// at once; an offer priced in money goes to the server without a receipt, which refuses it.
    /// </summary>
    private void startPurchase(OfferConfig offer, List<Purchase> steps)
    {
        mOffer = offer;
        mPending.Clear();

        if (steps.Count == 0)
        {
            fail("nothing_to_buy");
        }
        else if (Engine.Instance.connection.offlineMode || Engine.Instance.playerController.player == null)
        {
            fail("offline");
        }
        else
        {
            mPending.AddRange(steps);
            send(mPending[0]);
        }
    }

    private void send(Purchase p)
    {
        Engine.Instance.connection.buyProduct(p.productId, p.price, p.currency, null, null);
    }

    private void fail(string cause)
    {
        OfferConfig offer = mOffer;
        mOffer = null;
        mPending.Clear();
        if (onPurchaseFailed != null)
        {
            onPurchaseFailed(offer, cause);
        }
    }

    private void purchaseSuccessful(ServerMessagePurchaseSuccessful msg)
    {
        if (mPending.Count == 0)
        {
            return;
        }

        Purchase done = mPending[0];
        mPending.RemoveAt(0);
        Engine.Instance.platformInterface.EventPurchaseVirtualMoney(done.currency, done.price, done.productId, null, 0f);

        if (mPending.Count > 0)
        {
            // Sent a frame later, so PlayerController has taken the new buy counter from this answer.
            StartCoroutine(sendNext());
            return;
        }

        OfferConfig offer = mOffer;
        mOffer = null;
        if (onPurchaseSuccess != null)
        {
            onPurchaseSuccess(offer, msg.products);
        }
    }

    private IEnumerator sendNext()
    {
        yield return null;
        if (mPending.Count > 0)
        {
            send(mPending[0]);
        }
    }

    private void purchaseFailed(ServerMessagePurchaseFailed msg)
    {
        if (mPending.Count > 0)
        {
            fail(msg.cause);
        }
    }
}
