/*
 * Unit tests that build a small Unity scene in code and drive the game's model through purchases,
 * level-ups, upgrades, location buys, resets, the coin-cloner shop, save and load, offline
 * earnings and the share-selling dialog. Build runs before every test through the constructor and
 * again mid-test when a save is reloaded; it resets Host, wires the managers, fills each manager
 * from JSON rows and steps one frame. Cash and CashAndFrame set the player's money, and the second
 * also lets rooms refresh during a frame. Expected numbers in the asserts come from the JSON
 * tables kept as constants below.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Achievements;
using MiniJsonEL;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game model on a small scene: two locations of two rooms, the managers, and the game controller
// (never started: its Start boots the whole game).
public class ModelTests
{
    /// <summary>
    /// Rows are handed out to rooms in scene order: rooms[0] gets the first Slots row (price 4,
    /// value 2 every 2 s), rooms[1] Pachinko at 60, and rooms[2] and rooms[3] the two dearer rows
    /// of the second location.
    /// </summary>
    const string Games = @"[{""ObjectId"":""Game1"",""Games"":""Slots"",""StartingPrice"":4,""StartingTime"":2,""StartingValue"":2,""Inflation"":1.07},
        {""ObjectId"":""Game2"",""Games"":""Pachinko"",""StartingPrice"":60,""StartingTime"":3,""StartingValue"":30,""Inflation"":1.15},
        {""ObjectId"":""Game1"",""Games"":""Slots"",""StartingPrice"":1000,""StartingTime"":4,""StartingValue"":100,""Inflation"":1.07},
        {""ObjectId"":""Game2"",""Games"":""Pachinko"",""StartingPrice"":5000,""StartingTime"":6,""StartingValue"":600,""Inflation"":1.07}]";
    /// <summary>
    /// A room's count reaching XP reaches that level: 10 applies one Stars step and 25 a Profit
    /// bonus of 2, as the level-up test traces.
    /// </summary>
    const string Levels = @"[{""Level"":0,""XP"":0},{""Level"":1,""XP"":10,""Stars"":1},{""Level"":2,""XP"":25,""Rarity"":""Silver"",""Bonus"":2,""Type"":""Profit""}]";
    /// <summary>
    /// U3 matches U1 except for a cost of 1e9, so purchase-all can never afford it in these tests.
    /// </summary>
    const string Upgrades = @"[{""ObjectId"":""U1"",""Game"":""Slots"",""Type"":""Profit"",""Amount"":100,""Cost"":10,""CashType"":""Money""},
        {""ObjectId"":""U2"",""Game"":""All"",""Type"":""Speed"",""Amount"":2,""Cost"":10,""CashType"":""Money""},
        {""ObjectId"":""U3"",""Game"":""Slots"",""Type"":""Profit"",""Amount"":100,""Cost"":1e9,""CashType"":""Money""}]";

    ClickerGameController game;
    LevelUpObjectManager manager;
    InvestorManager investors;
    CasinoManager casinos;
    DCListController upgradeList;
    /// <summary>
    /// Filled by Build in creation order, two per location, so indexes 0 and 1 are the first
    /// location and 2 and 3 the second.
    /// </summary>
    readonly List<LevelupObjectController> rooms = new List<LevelupObjectController>();

    public ModelTests() => Build();

    void Build()
    {
        // Clearing rooms matters because Build runs a second time in the save test and must not
        // keep the old controllers.
        Host.Reset();
        rooms.Clear();
        game = Add<ClickerGameController>("Game");
        game.enabled = false;
        // Writes the private static singleton field by reflection, so code that reaches the
        // controller through its static instance gets this disabled one.
        typeof(ClickerGameController).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, game);
        game._clickerUIController = Add<ClickerUIController>("HUD");
        // SettingsManager.Instance is read two lines down, so these components must exist before
        // the investors' bonus is copied.
        foreach (var type in new[] { typeof(SoundManager), typeof(ClickerAnalytics), typeof(SettingsManager), typeof(AdBoostManager),
                                     typeof(ShopManager), typeof(OddballManager), typeof(FairieManager) })
            new GameObject(type.Name).AddComponent(type);
        investors = Add<InvestorManager>("Investors");
        investors.Bonus = SettingsManager.Instance.StartingInvestorBonus;
        manager = Add<LevelUpObjectManager>("Rooms");
        casinos = Add<CasinoManager>("Casinos");
        // One shared list instance, so each casino added in the loop shows up in both the casino
        // manager and the room manager.
        casinos.casinoControllers = manager.listControllers = new List<CasinoController>();
        var sectors = new GameObject("Sectors");
        // Unity defers Awake and OnEnable of components on an inactive object until activation, so
        // SectorManager first runs only once both sectors are in its list.
        sectors.SetActive(false);
        sectors.AddComponent<SectorManager>().Sectors = new List<Sector>();
        for (int s = 0; s < 2; s++)
        {
            var sector = Add<Sector>("Sector" + s);
            var casino = sector.CasinoController = Add<CasinoController>("Casino", sector.transform);
            casino.PurchasedContainer = new GameObject("Owned");
            casino.PurchasableVisibleContainer = new GameObject("ForSale");
            casino.PurchasableInvisibleContainer = new GameObject("Hidden");
            for (int r = 0; r < 2; r++)
            {
                var room = Add<LevelupObjectController>("Room" + r, casino.transform);
                // Empty arrays and stub buttons stand in for the room's UI references.
                room.timerSliders = new Image[0];
                room.purchasedPriceLabel = room.unpurchasedCostLabel = room.titleLabels = new Text[0];
                room.purchasedBuyMoreItems = Add<Button>("More", room.transform);
                room.unpurchasedBuyItems = Add<Button>("Buy", room.transform);
                room.effectLocator = new GameObject("Fx");
                rooms.Add(room);
            }
            casinos.casinoControllers.Add(casino);
            sectors.GetComponent<SectorManager>().Sectors.Add(sector);
        }
        sectors.SetActive(true);

        var upgrades = Add<UpgradesManager>("Upgrades");
        upgradeList = upgrades.listController = Add<DCListController>("UpgradeList");
        // Only two cells for three upgrade rows; after a purchase a cell moves on to the next
        // unbought row.
        for (int i = 0; i < 2; i++) Add<DCListObjectController>("Cell" + i, upgradeList.transform);

        // Location1 costs 0 and is already owned after setup, as the location test checks;
        // Location2 costs 100.
        casinos.Setup(Rows(@"[{""ObjectId"":""Location1"",""Cost"":0},{""ObjectId"":""Location2"",""Cost"":100}]"));
        manager.Setup(Rows(Games));
        manager.SetupGameLevels(Rows(Levels));
        upgrades.Setup(Rows(Upgrades));
        // Four is exactly the starting price of the first Slots room, so rooms[0].OnPurchaseCell
        // succeeds in tests that set no cash.
        game.CurrentCashTotal = 4;
        Host.Step(0.01f);
    }

    static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Throws InvalidCastException if the JSON's top level is not an array.
    /// </summary>
    static List<object> Rows(string json) => (List<object>)Json.Deserialize(json);

    /// <summary>
    /// Sets the total and the lerp total together so the two never disagree.
    /// </summary>
    void Cash(double amount) => game.CurrentCashTotal = game.CurrentCashLerpTotal = amount;

    void CashAndFrame(double amount)    // rooms see what they can afford in their per-frame update
    {
        Cash(amount);
        Host.Step(0.01f);
    }

    [Fact]
    public void ARoomDearerThanTheCashIsNotBought()
    {
        rooms[1].OnPurchaseCell();                      // 60 is more than the 4 the player has
        Assert.False(rooms[1].IsPurchased);
        Assert.Equal(4, game.CurrentCashTotal);
    }

    [Fact]
    public void RoomsLevelUpAtTheGameLevelsThresholds()
    {
        Cash(1e6);
        rooms[0].OnPurchaseCell();
        // one short of each threshold (10, 25), then the threshold: 10 doubles the speed, 25 doubles it again and the profit
        foreach (var (buy, level, perSecond) in new[] { (8, 0, 9 * 2 / 2.0), (1, 1, 10 * 2 / 1.0), (14, 1, 24 * 2 / 1.0), (1, 2, 25 * 2 * 2 / 0.5) })
        {
            game.PurchaseMulitplier = buy;
            rooms[0].OnPurchaseMore();
            Assert.Equal(level, rooms[0].CurrentGameLevel.level);
            Assert.Equal(perSecond, rooms[0].ValuePerSecond, 6);
        }
        Assert.Equal(ClickerConstants.Rarity.Silver, rooms[0].CurrentGameLevel.rarity);
        Assert.Same(rooms[0], manager.GetObjectControllerWithLevel(2));
        // Both downgrades take a factor of 2 off profit and speed, leaving 25 rooms at 2 per
        // second each, so 50.
        rooms[0].DowngradeTopic(ClickerConstants.UpgradeType.Profit, 2);
        rooms[0].DowngradeTopic(ClickerConstants.UpgradeType.Speed, 2);
        Assert.Equal(25 * 2 / 1.0, rooms[0].ValuePerSecond, 6);   // each downgrade undoes a doubling
    }

    [Fact]
    public void UpgradesMultiplyProfitAndHalveTheTimer()
    {
        Cash(4);
        rooms[0].OnPurchaseCell();
        // One Slots room yields 2 every 2 s, so before is 1.
        double before = rooms[0].ValuePerSecond;
        Cash(20);
        var cell = (DCListObjectController)upgradeList.Items[0];
        cell.OnPurchaseCell();                          // U1: +100% profit on Slots
        // U1 costs 10 of the 20, leaving 10.
        Assert.Equal(10, game.CurrentCashTotal);
        Assert.Equal(2 * before, rooms[0].ValuePerSecond, 6);
        Assert.Equal(1e9, cell.Price);                  // the cell took the next row, U3
        UpgradesManager.Instance.PurchaseAllAvailableUpgrades();   // U2 only: U3 is too dear
        // U2 costs the remaining 10; its speed doubling on top of U1's profit doubling makes the
        // rate four times the start.
        Assert.Equal(0, game.CurrentCashTotal);
        Assert.Equal(4 * before, rooms[0].ValuePerSecond, 6);
        Assert.True(upgradeList.ListItems[1].IsPurchased);
        Assert.False(upgradeList.ListItems[2].IsPurchased);
    }

    [Fact]
    public void ALocationIsBoughtWhenTheCashCoversIt()
    {
        var second = casinos.casinoControllers[1];
        Assert.True(casinos.casinoControllers[0].Casino.IsPurchased);
        Assert.Equal(CasinoController.PurchaseState.NotPurchasableVisible, SectorManager.Instance.GetPurchaseState(second.Casino));
        Cash(150);
        Assert.Equal(CasinoController.PurchaseState.PurchasableVisible, SectorManager.Instance.GetPurchaseState(second.Casino));
        second.OnCasinoPurchase();
        Assert.True(second.Casino.IsPurchased);
        // 150 minus Location2's cost of 100.
        Assert.Equal(50, game.CurrentCashTotal);
        Assert.Equal(1, casinos.ToDictionary()["MaxCasinoPurchased"]);
        // The containers are only switched in the next frame, hence the step before checking them.
        Host.Step(0.01f);
        Assert.True(second.PurchasedContainer.activeSelf);
        Assert.False(second.PurchasableVisibleContainer.activeSelf);
    }

    [Fact]
    public void ADoomsdayPaysTheMutantsAndStartsOverWithFourCash()
    {
        CashAndFrame(1e6);
        rooms[0].OnPurchaseCell();
        rooms[1].OnPurchaseCell();
        game.LifeTimeEarnings = 1e15;
        investors.CalculateNewInvestors();
        double mutants = investors.InvestorsGainedOnRestart;
        // 1e15 / 1e13 = 100, √100 = 10, 150 · 10 = 1500, plus 2 for the two owned rooms gives
        // 1502.
        Assert.Equal(150 * Math.Sqrt(100) + 2, mutants, 6);     // 150·√(earnings/1e13) plus a human per room
        // Selling the shares starts a new run: cash back to 4, rooms cleared, no games unlocked,
        // and the reset counter at 1.
        game.SharesSold();
        Assert.Equal(mutants, investors.CurrentInvestorTotal, 6);
        Assert.Equal(4, game.CurrentCashTotal);
        Assert.False(rooms[0].IsPurchased);
        Assert.Equal(0, rooms[0].CurrentCount);
        Assert.Equal(0, manager.GetNumGamesUnlocked());
        Assert.Equal(1, game.LifeTimeResets);
    }

    [Fact]
    public void TheCoinClonerCostsFollowTheTable()
    {
        var shop = ShopManager.Instance;
        // Rows are out of order on purpose; the cost is picked by how many clones are owned, not
        // by row position.
        shop.SetupCoinCloner(Rows(@"[{""NumMultipliers"":5,""Cost"":200},{""NumMultipliers"":1,""Cost"":50},{""NumMultipliers"":3,""Cost"":100}]"));
        var store = new GameObject("Store");
        // The store is wired while inactive and then activated, so its components first run with
        // every reference already set.
        store.SetActive(false);
        var controller = store.AddComponent<BoostStoreController>();
        controller.BoosterBoosterContainer = new GameObject("Booster");
        controller.CoinClonerDescriptionText = Add<Text>("Description");
        shop.listController = store.AddComponent<DCListController>();
        var item = Add<BoostShopItem>("CoinCloner", store.transform);
        // Must match the ObjectId of the shop row below for the item to get its cost and gold cash
        // type.
        item.Name = "Multiplier3x";
        controller.BoostItems.Add(item);
        shop.Setup(Rows(@"[{""ObjectId"":""Multiplier3x"",""Cost"":50,""CashType"":""Gold""}]"));
        store.SetActive(true);
        int changes = 0;
        shop.onMultiplierChanged += () => changes++;
        game.CurrentGoldTotal = 1000;
        for (int i = 0; i < 4; i++) item.Purchase();    // owning 0, 1, 2 costs 50; owning 3 costs 100
        // Four purchases cost 50 + 50 + 50 + 100 = 250 gold, leaving 750 of 1000.
        Assert.Equal(750, game.CurrentGoldTotal);
        Assert.Equal(8, shop.CoinClonerMultiplier);       // 1 → 2 → 4 → 6 → 8
        Assert.Equal(4, changes);
        // Owning four, the next clone costs 100, the same as owning three.
        Assert.Equal(100, item.Price);
    }

    [Fact]
    public void SaveThenLoadGivesTheSameModel()
    {
        CashAndFrame(1e6);
        rooms[0].OnPurchaseCell();
        // Ten more on top of the first give a count of 11, past the level-1 threshold of 10.
        game.PurchaseMulitplier = 10;
        rooms[0].OnPurchaseMore();
        rooms[1].OnPurchaseCell();
        ((DCListObjectController)upgradeList.Items[0]).OnPurchaseCell();
        casinos.casinoControllers[1].OnCasinoPurchase();
        investors.AddSharesBonus(12);
        double value = manager.TotalValuePerSecondForAllGames();
        string saved = Json.Serialize(new Dictionary<string, object> {
            { "Casino", casinos.ToDictionary() }, { "Rooms", manager.ToDictionary() }, { "Investors", investors.ToDictionary() },
            { "Upgrades", UpgradesManager.Instance.ToDictionary() }, { "Achievements", AchievementManager.Instance.ToDictionary() } });

        // Rebuilds a fresh scene over the old fields, so every reference below points to new,
        // unsaved objects.
        Build();
        var data = (Dictionary<string, object>)Json.Deserialize(saved);
        casinos.FromDictionary((Dictionary<string, object>)data["Casino"]);
        manager.FromDictionary((Dictionary<string, object>)data["Rooms"]);
        investors.FromDictionary((Dictionary<string, object>)data["Investors"]);
        UpgradesManager.Instance.FromDictionary((Dictionary<string, object>)data["Upgrades"]);
        AchievementManager.Instance.FromDictionary((Dictionary<string, object>)data["Achievements"]);

        Assert.Equal(11, rooms[0].CurrentCount);
        Assert.Equal(1, rooms[0].CurrentGameLevel.level);
        Assert.True(rooms[1].IsPurchased);
        Assert.False(rooms[2].IsPurchased);
        Assert.True(casinos.casinoControllers[1].Casino.IsPurchased);
        Assert.Equal(12, investors.CurrentInvestorTotal);
        Assert.True(upgradeList.ListItems[0].IsPurchased);
        Assert.Equal(value, manager.TotalValuePerSecondForAllGames(), 6);
        // Serializing again must give the identical string, so a load followed by a save changes
        // nothing in any section.
        Assert.Equal(saved, Json.Serialize(new Dictionary<string, object> {
            { "Casino", casinos.ToDictionary() }, { "Rooms", manager.ToDictionary() }, { "Investors", investors.ToDictionary() },
            { "Upgrades", UpgradesManager.Instance.ToDictionary() }, { "Achievements", AchievementManager.Instance.ToDictionary() } }));
    }

    [Fact]
    public void PurchasesNeedTheMoneyAndTakeIt()
    {
        Cash(10);
        // Asking for more than held returns false; the 10 stays, as the next two lines show.
        Assert.False(game.RemoveCash(11));
        Assert.True(game.RemoveCash(4));
        Assert.Equal(6, game.CurrentCashTotal);
        game.CurrentGoldTotal = 5;
        Assert.False(game.RemoveGold(6));
        // Taking exactly all the gold succeeds and leaves zero.
        Assert.True(game.RemoveGold(5));
        Assert.Equal(0, game.CurrentGoldTotal);
    }

    [Fact]
    public void BuyingManyRoomsInflatesEachPrice()
    {
        Cash(1e12);
        rooms[0].OnPurchaseCell();                      // the first costs the starting 4
        game.PurchaseMulitplier = 10;
        double expected = 4, price = 4;
        // Each further room costs the previous price times 1.07: 4·1.07, 4·1.07², … 4·1.07¹⁰,
        // added to the first 4.
        for (int i = 0; i < 10; i++) expected += price *= 1.07;
        rooms[0].OnPurchaseMore();
        Assert.Equal(1e12 - expected, game.CurrentCashTotal, 3);
        Assert.Equal(11, rooms[0].CurrentCount);
    }

    [Fact]
    public void OfflineEarningsCountABoostThatEndedWhileAwayForItsShare()
    {
        rooms[0].OnPurchaseCell();                      // 2 cash every 2 s
        // Last save 100 s ago; at 1 cash per second that is 100 unboosted.
        game.LastTimeStamp = DateTime.Now.AddSeconds(-100);
        AdBoostManager.Instance.FromDictionary(new Dictionary<string, object> {
            { "CurrentMultiplier", 2L }, { "EndStamp", DateTime.Now.AddSeconds(-50).ToString("o") } });
        Assert.Equal(1, AdBoostManager.Instance.CurrentMultiplier);
        // 100 base plus an extra 50 for the doubled half gives 150.
        Assert.Equal(150, game.EarningsSinceLastSave(true), 0);    // 100, and half of it doubled
    }

    [Theory]
    [InlineData(3, 0, "atleast 5 shares")]
    [InlineData(20, 100, "at least 25%")]
    [InlineData(30, 100, "about to gain 30")]
    public void SellingSharesWarnsBelowFiveAndBelowAQuarter(double gained, double owned, string warning)
    {
        var dialog = Add<PopupDialog>("Dialog");
        dialog.dialogScreen = new GameObject("Screen");
        dialog.messageText = Add<Text>("Message");
        investors.CurrentInvestorTotal = owned;
        investors.InvestorsGainedOnRestart = gained;
        investors.OnSellShares();
        Assert.Contains(warning, dialog.messageText.text);
    }

    class SettableInt : ObfuscatedInt
    {
        public SettableInt(int v) : base(v) { }
        /// <summary>
        /// Exposes the base type's protected Set, so the test can write raw bytes from BitConverter
        /// and read them back through the int conversion.
        /// </summary>
        public void Put(int v) => Set(BitConverter.GetBytes(v));
    }

    [Fact]
    public void ObfuscatedValuesReadBackWhatWasSet()
    {
        var masked = new SettableInt(7);
        masked.Put(-123456);
        Assert.Equal(-123456, (int)masked);
        // Characters beyond a single byte, such as '€', check that the whole char survives the
        // round trip.
        Assert.Equal('é', (char)(ObfuscatedChar)'é');
        Assert.Equal('€', (char)(ObfuscatedChar)'€');
        Assert.Equal(2.5, (double)(ObfuscatedDouble)2.5);
    }
}
