using System;

/// <summary>
/// One offer of the config: what it hands out and what it costs. Which price field is set tells
/// the currency: coins or ability points, a chest token count (chests), or euros (qual offers).
/// </summary>
[Serializable]
public class OfferConfig {

    public string productId { get; set; }
    public string specialId { get; set; }
    public string type { get; set; }
    public uint quantity { get; set; }
    public float euros { get; set; }
    public uint coins { get; set; }
    public uint abilityPoints { get; set; }
    public uint ctCom { get; set; }
    public uint ctUnc { get; set; }
    public uint ctRare { get; set; }
    public uint ctEpic { get; set; }
}

/// <summary>
/// The offers of the config, one list per shop page (ShopOfferType) and the chests of the keys page.
/// </summary>
[Serializable]
public class OffersConfig {

    public OfferConfig[] boosters { get; set; }
    public OfferConfig[] abilities { get; set; }
    public OfferConfig[] qual { get; set; }
    public OfferConfig[] chests { get; set; }
}

/// <summary>
/// What a purchase handed out. A booster holds its units; a chest holds the products inside it.
/// </summary>
[Serializable]
public class Product {

    public string productId { get; set; }
    public uint coins { get; set; }
    public uint qual { get; set; }
    public ChestTokens chestTokens { get; set; }
    public UnitTile[] booster { get; set; }
    public Product[] chest { get; set; }
}
