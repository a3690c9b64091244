// The deck editor and unit training: the deck laid as tiles in the DeckEditor scene, edited by a
// drag, saved to the game-server stand-in on leaving and read back by a new session; a training
// through UpgradeHandler against the stand-in; the deck filters' rules; the sacrifice arithmetic
// of DeckEditorController.
using UnityEngine;

public class DeckEditorTests
{
    // The stand-in's starter units: the deck u1-u6, the collection u7-u12.
    static readonly string[] StarterDeck = { "u1", "u2", "u3", "u4", "u5", "u6" };

    /// <summary>Opens the deck editor and waits for the player's units from the stand-in, laid as tiles.</summary>
    static DeckEditorController OpenEditor(GameRun run)
    {
        Engine.Instance.sceneHelper.LoadScene("DeckEditor");
        DeckEditorController editor = Engine.Instance.deckEditorController;
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "DeckEditor" && Tiles("DeckContainer").Length == 6 && Tiles("Content").Length == 6, 10), "no inventory");
        run.RunUntil(() => false, 0.5f);
        return editor;
    }

    static string[] Tiles(string container) =>
        GameObject.Find(container).GetComponentsInChildren<Tile>().Select(t => t.tileId).ToArray();

    static string[] Deck(DeckEditorController editor) =>
        Enumerable.Range(0, editor.deckUnitCount).Select(editor.DeckIdByIndex).ToArray();

    [Fact]
    public void DeckIsFilteredSwappedSavedAndReadBackByANewSession()
    {
        using GameRun run = GameRun.AtMainMenu();
        DeckEditorController editor = OpenEditor(run);
        Assert.Equal(StarterDeck, Deck(editor));

        // the filter taps typed as a player's: `show` lists only the tiles the filter keeps
        string shown = run.Type("click Filters/FilterRarity", "click Filters/FilterRarity", "show", "click FilterReset", "show");
        Assert.Contains("collection (1 of 6): u11 unc_swim_inf1 r2 L1" + Environment.NewLine, shown);
        string reset = shown.Split(Environment.NewLine).Last(l => l.StartsWith("collection"));
        Assert.StartsWith("collection (6 of 6): ", reset);
        string[] listed = reset.Split(", ");
        Assert.Equal((6, 6), (listed.Length, listed.Distinct().Count()));

        // the host's drag: a collection tile dropped onto a deck tile
        GameRun.Drag("u8", "u1");
        // the second epic of one name, from either side of the swap
        Assert.False(editor.SwapEditorTile("u12", "u3"));
        Assert.False(editor.SwapEditorTile("u3", "u12"));
        Assert.NotNull(GameRun.Find<DialogWarning>());
        string[] deck = { "u8", "u2", "u3", "u4", "u5", "u6" };
        Assert.Equal(deck, Deck(editor));
        Assert.Equal(deck, Tiles("DeckContainer"));

        // leaving the editor sends the deck
        string[] saved = null;
        ServerMessageInventoryTilesChangeOk.OnMessage onSaved = m => saved = m.deck;
        ServerMessageInventoryTilesChangeOk.onMessage += onSaved;
        GameObject.Find("ButtonBack").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(run.RunUntil(() => saved != null && GameRun.ActiveScene == "MainMenu", 10));
        ServerMessageInventoryTilesChangeOk.onMessage -= onSaved;
        Assert.Equal(deck, saved);

        // a new session without the local copy reads the deck from the stand-in and sends no empty deck
        File.Delete(Path.Combine(run.DataDir, "playerCollection.dat"));
        run.Restart();
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "MainMenu", 30));
        string[] readBack = null;
        string refused = null;
        ServerMessageInventoryTiles.OnMessage onInventory = m => readBack = m.deck;
        ServerMessageInventoryTilesChangeFailed.OnMessage onRefused = m => refused = m.cause;
        ServerMessageInventoryTiles.onMessage += onInventory;
        ServerMessageInventoryTilesChangeFailed.onMessage += onRefused;
        editor = OpenEditor(run);
        ServerMessageInventoryTiles.onMessage -= onInventory;
        ServerMessageInventoryTilesChangeFailed.onMessage -= onRefused;
        Assert.Null(refused);
        Assert.Equal(deck, readBack);
        Assert.Equal(deck, Deck(editor));
    }

    [Fact]
    public void TrainingGivesThePreviewedUnitAndTakesItsCoinsAndARefusalChangesNothing()
    {
        using GameRun run = GameRun.AtMainMenu();
        DeckEditorController editor = OpenEditor(run);
        UpgradeHandler upgrade = GameRun.Find<UpgradeHandler>();
        PlayerController player = Engine.Instance.playerController;
        Assert.Equal(1000u, player.coins);

        upgrade.setShow(true);
        upgrade.setUnit(editor.GetTileById("u1"));
        upgrade.sacrificeTileIds.Add("u7");
        upgrade.sacrificeTileIds.Add("u10");
        upgrade.fireOnSacrificesChanged();
        // u7 has u1's name: 2 x 10 exp, u10 10 exp; 5 coins per exp
        sacrificeInfo info = editor.GetSacrificeInfo("u1", upgrade.sacrificeTileIds);
        Assert.Equal(150, info.cost);
        Assert.Equal(3u, info.resultUnit.level);
        Assert.Equal(130u, info.resultUnit.exp);

        UnitTile trained = null;
        ServerMessageUnitTrained.OnMessage onTrained = m => trained = m.trainedUnit;
        ServerMessageUnitTrained.onMessage += onTrained;
        upgrade.DoUpgrade();
        Assert.True(run.RunUntil(() => trained != null, 10));
        ServerMessageUnitTrained.onMessage -= onTrained;
        Assert.Equal((info.resultUnit.level, info.resultUnit.exp), (trained.level, trained.exp));
        UnitPowers p = info.resultUnit.power, q = trained.power;
        Assert.Equal((p.n, p.ne, p.se, p.s, p.sw, p.nw), (q.n, q.ne, q.se, q.s, q.sw, q.nw));
        Assert.Equal(3u, editor.GetTileById("u1").level);
        Assert.Null(editor.GetTileById("u7"));
        Assert.Null(editor.GetTileById("u10"));
        Assert.Equal(850u, player.coins);

        // u2 swapped out of the deck here but not saved: the stand-in still has it in the deck
        Assert.True(editor.SwapEditorTile("u9", "u2"));
        upgrade.sacrificeTileIds.Add("u2");
        upgrade.fireOnSacrificesChanged();
        string cause = null;
        ServerMessageUnitTrainFailed.OnMessage onFailed = m => cause = m.cause;
        ServerMessageUnitTrainFailed.onMessage += onFailed;
        upgrade.DoUpgrade();
        Assert.True(run.RunUntil(() => cause != null, 10));
        ServerMessageUnitTrainFailed.onMessage -= onFailed;
        Assert.Equal("sacrificeInDeck", cause);
        Assert.NotNull(editor.GetTileById("u2"));
        Assert.Equal(3u, editor.GetTileById("u1").level);
        Assert.Equal(850u, player.coins);
        Assert.Empty(upgrade.sacrificeTileIds);
    }

    static UnitTile Unit(string id, string name = "n", uint rarity = 1, string special = null, string type = "infantry",
        string origin = "humanoid", string age = "old", uint level = 1, uint exp = 100)
    {
        return new UnitTile
        {
            tileId = id, name = name, rarity = rarity, special = special, type = type, origin = origin, age = age,
            level = level, exp = exp, sacValue = (int)Math.Ceiling(exp / 10.0 - 0.5),
            power = new UnitPowers { n = 3, ne = 2, se = 2, s = 1, sw = 1, nw = 2 }, trainDirections = new UnitPowers()
        };
    }

    static string[] Filtered(DeckFilterBase filter, int index, Dictionary<string, UnitTile> units, bool enable = true)
    {
        filter.enable = enable;
        filter.index = index;
        var ids = units.Keys.ToList();
        filter.Filter(ids, units);
        return ids.OrderBy(id => id).ToArray();
    }

    [Fact]
    public void EachFilterKeepsOnlyItsValue()
    {
        var units = new[]
        {
            Unit("a", "spear", rarity: 1, origin: "humanoid"),
            Unit("b", "drake", rarity: 2, special: "flying", type: "cavalry", origin: "nonHumanoid", age: "new"),
            Unit("c", "eel", rarity: 4, special: "swimming", type: "ranged", origin: "nonHumanoid"),
            Unit("d", "bow", rarity: 2, type: "ranged", age: "new"),
        }.ToDictionary(u => u.tileId);

        Assert.Equal(new[] { "b", "d" }, Filtered(new DeckFilterRarity(), 1, units));
        Assert.Equal(new[] { "a", "d" }, Filtered(new DeckFilterMovement(), 0, units));
        Assert.Equal(new[] { "b" }, Filtered(new DeckFilterMovement(), 2, units));
        Assert.Equal(new[] { "c", "d" }, Filtered(new DeckFilterType(), 2, units));
        Assert.Equal(new[] { "b", "d" }, Filtered(new DeckFilterNew(), 0, units));
        Assert.Equal(new[] { "a", "b", "c", "d" }, Filtered(new DeckFilterRarity(), 1, units, enable: false));

        // the category: humanoid or not; with an event filter its first value is the event's boosted units
        Assert.Equal(new[] { "a", "d" }, Filtered(new DeckFilterCategory(), 0, units));
        Assert.Equal(new[] { "b", "c" }, Filtered(new DeckFilterCategory(), 1, units));
        var category = new DeckFilterCategory();
        category.eventFilter = new DeckFilterEvent(new[] { new BoostedUnit { tile = "eel" } });
        Assert.Equal(new[] { "c" }, Filtered(category, 0, units));
        Assert.Equal(new[] { "a", "d" }, Filtered(category, 1, units));
        Assert.Equal(new[] { "b", "c" }, Filtered(category, 2, units));
        category.eventFilter.boostedUnits = null;
        Assert.Equal(new[] { "a", "b", "c", "d" }, Filtered(category, 0, units));

        // sacrifices for a unit: not itself, none rarer
        Assert.Equal(new[] { "a", "d" }, Filtered(new DeckFilterUpgrade(units["b"]), 0, units));
    }

    [Fact]
    public void SacrificesAddRoundedExpForCoinsUpToTheTopLevel()
    {
        using GameRun run = GameRun.AtMainMenu();
        DeckEditorController editor = Engine.Instance.deckEditorController;
        // the stand-in's table for rarity 1: level 1 100 exp, 2 110, 3 130, 4 160, 5 200 ... 20 2000, 21 2200
        editor.AddTile(new[]
        {
            Unit("t1", "spear"), Unit("t20", "spear", level: 20, exp: 2000),
            Unit("s455", "bow", exp: 455), Unit("s456", "bow", exp: 456), Unit("same", "spear", exp: 100),
            Unit("s2500", "bow", exp: 2500), Unit("s1000", "bow", exp: 1000),
        });

        // exp / 10 rounded with halves down: 45 and 46; 5 coins each
        sacrificeInfo info = editor.GetSacrificeInfo("t1", new[] { "s455", "s456" });
        Assert.Equal((191u, 4u, 455), (info.resultUnit.exp, info.resultUnit.level, info.cost));
        Assert.Equal((false, 4, 9, 91), (info.isMaxLvl, info.endLvl, info.expToNextLvl, info.sacrificeValueTotal));
        Assert.Equal(editor.GetTileById("t1").sumPower() + 3, info.resultUnit.sumPower());
        Assert.Equal((1u, 100u), (editor.GetTileById("t1").level, editor.GetTileById("t1").exp));

        // a sacrifice of the same name counts twice, in exp and in coins
        info = editor.GetSacrificeInfo("t1", new[] { "same" });
        Assert.Equal((120u, 2u, 100), (info.resultUnit.exp, info.resultUnit.level, info.cost));

        // level 21 is the top: exp stops at its limit and a later sacrifice costs nothing
        info = editor.GetSacrificeInfo("t20", new[] { "s2500", "s1000" });
        Assert.Equal((2200u, 21u, 1250), (info.resultUnit.exp, info.resultUnit.level, info.cost));
        Assert.Equal((true, 21, 0, 200), (info.isMaxLvl, info.endLvl, info.expToNextLvl, info.sacrificeValueTotal));
    }
}
