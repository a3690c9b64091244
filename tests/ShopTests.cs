// The shop, chests and keys: a booster bought through ShopController and ConnectionManager from the
// game-server stand-in; a daily key claimed in the task scene and its countdown back to ready; the
// affordability and missing-currency rules of ShopController, and the purchases the stand-in refuses.
using UnityEngine;
using UnityEngine.UI;

public class ShopTests
{
    // The stand-in's new player: 1000 coins, 100 ability points, 50 qual, keys 2 common and 1
    // uncommon; 10 coins or 2 ability points per qual.

    static OfferConfig Offer(ShopController shop, ShopOfferType type, string productId)
    {
        shop.setOfferType(type);
        return shop.getOffers().Single(o => o.productId == productId);
    }

    /// <summary>Buys through ShopController and waits for its answer: the product, or the cause.</summary>
    static (Product product, string cause) Buy(GameRun run, ShopController shop, Action purchase)
    {
        Product product = null;
        string cause = null;
        bool done = false;
        ShopController.OnPurchaseSuccess ok = (o, p) => { product = p; done = true; };
        ShopController.OnPurchaseFailed failed = (o, c) => { cause = c; done = true; };
        shop.onPurchaseSuccess += ok;
        shop.onPurchaseFailed += failed;
        purchase();
        Assert.True(run.RunUntil(() => done, 10), "no purchase answer");
        shop.onPurchaseSuccess -= ok;
        shop.onPurchaseFailed -= failed;
        run.RunUntil(() => false, 0.1f);
        return (product, cause);
    }

    [Fact]
    public void BoosterBoughtWithCoinsBringsItsUnitsAndTheNewBalance()
    {
        using GameRun run = GameRun.AtMainMenu();
        ShopController shop = Engine.Instance.shopController;
        PlayerController player = Engine.Instance.playerController;
        OfferConfig booster = Offer(shop, ShopOfferType.boosters, "comBooster");

        var (product, cause) = Buy(run, shop, () => shop.purchaseProduct(booster));

        Assert.Null(cause);
        Assert.Equal("comBooster", product.productId);
        Assert.Equal(3, product.booster.Length);
        Assert.All(product.booster, u => Assert.Equal(1u, u.rarity));
        Assert.Equal(3, product.booster.Select(u => u.tileId).Distinct().Count());
        Assert.Equal(800u, player.coins);
        Assert.Equal(50u, player.quals);
    }

    [Fact]
    public void ClaimedKeyCountsDownToReadyAgain()
    {
        using GameRun run = GameRun.AtMainMenu(s => s.FastKeySeconds = 2);
        Engine.Instance.sceneHelper.LoadScene("TaskScene");
        KeyClaimHelper fast = null, slow = null;
        Assert.True(run.RunUntil(() =>
        {
            KeyClaimHelper[] keys = UnityEngine.Object.FindObjectsOfType<KeyClaimHelper>();
            fast = keys.FirstOrDefault(k => k.currentMode == KeyClaimMode.fast);
            slow = keys.FirstOrDefault(k => k.currentMode == KeyClaimMode.slow);
            return fast != null && fast.currentState == KeyClaimState.ready && slow.currentState == KeyClaimState.ready;
        }, 10), "the keys are not ready");
        Button button = fast.GetComponent<Button>();
        Assert.True(button.interactable);

        button.onClick.Invoke();
        Assert.True(run.RunUntil(() => Engine.Instance.playerController.chestTokens.ctCom == 3 && fast.currentState == KeyClaimState.normal, 10), "no key");
        Assert.False(button.interactable);
        Assert.Equal(KeyClaimState.ready, slow.currentState);
        Assert.Equal("3", GameObject.Find("commonCount").GetComponent<TMPro.TextMeshProUGUI>().text);

        Assert.True(run.RunUntil(() => fast.currentState == KeyClaimState.ready, 5), "the countdown does not end ready");
        Assert.True(button.interactable);
        Assert.Equal("Ready!", fast.timerText.text);
    }

    [Fact]
    public void AffordabilityAndMissingCurrencyFollowTheBalancesAndTheQualRates()
    {
        using GameRun run = GameRun.AtMainMenu();
        ShopController shop = Engine.Instance.shopController;

        Assert.True(shop.canAfford(Offer(shop, ShopOfferType.boosters, "rareBooster")));      // 1000 coins
        Assert.False(shop.canAfford(Offer(shop, ShopOfferType.boosters, "epicBooster")));     // 2500 coins
        Assert.True(shop.canAfford(Offer(shop, ShopOfferType.abilities, "flyBooster")));      // 40 ability points
        Assert.True(shop.canAfford(Offer(shop, ShopOfferType.qual, "qual1")));                // money: the store would ask
        OfferConfig[] chests = Engine.Instance.connection.config.offers.chests;
        Assert.True(shop.canAfford(chests.Single(c => c.productId == "uncChest")));           // 1 uncommon key
        Assert.False(shop.canAfford(chests.Single(c => c.productId == "rareChest")));         // no rare key

        MissingCurrency missing = shop.getMissing(Offer(shop, ShopOfferType.boosters, "epicBooster"));
        Assert.Equal((1500, 0, 150), (missing.coins, missing.abilityPoints, missing.qualCost));
        missing = shop.getMissing(0, 151);
        Assert.Equal((0, 51, 26), (missing.coins, missing.abilityPoints, missing.qualCost));  // rounded up
        missing = shop.getMissing(1001, 100);
        Assert.Equal((1, 0, 1), (missing.coins, missing.abilityPoints, missing.qualCost));
        missing = shop.getMissing(Offer(shop, ShopOfferType.boosters, "comBooster"));
        Assert.Equal((0, 0, 0), (missing.coins, missing.abilityPoints, missing.qualCost));
    }

    [Fact]
    public void MissingCoinsAreBoughtWithQualAndRefusalsNameTheirCause()
    {
        using GameRun run = GameRun.AtMainMenu();
        ShopController shop = Engine.Instance.shopController;
        PlayerController player = Engine.Instance.playerController;

        // 800 coins left for a booster of 1000: the 200 missing cost 20 qual, then the booster takes all
        Assert.NotNull(Buy(run, shop, () => shop.purchaseProduct(Offer(shop, ShopOfferType.boosters, "comBooster"))).product);
        OfferConfig rare = Offer(shop, ShopOfferType.boosters, "rareBooster");
        var (product, cause) = Buy(run, shop, () => shop.purchaseProductAndMissing(rare, shop.getMissing(rare)));
        Assert.Null(cause);
        Assert.Equal(3, product.booster.Length);
        Assert.Equal((0u, 30u), (player.coins, player.quals));

        // 2500 missing coins cost 250 qual: the stand-in refuses, nothing is spent
        OfferConfig epic = Offer(shop, ShopOfferType.boosters, "epicBooster");
        (product, cause) = Buy(run, shop, () => shop.purchaseProductAndMissing(epic, shop.getMissing(epic)));
        Assert.Null(product);
        Assert.Equal("notEnoughQual", cause);
        Assert.Equal((0u, 30u), (player.coins, player.quals));

        // no coins for a booster bought directly, and no store for money
        Assert.Equal("notEnoughCoins", Buy(run, shop, () => shop.purchaseProduct(epic)).cause);
        Assert.Equal("unpaid", Buy(run, shop, () => shop.purchaseProduct(Offer(shop, ShopOfferType.qual, "qual1"))).cause);
    }
}
