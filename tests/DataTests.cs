/*
 * Loads every shipped table through its own loader and checks the lookups the game relies on.
 * These cover which stage each play mode serves, stage goals and block odds, store tabs and their
 * products, round-item prices, and whether display names resolve to localized text. The tables are
 * static, so each test calls LoadAll before reading them.
 */
using System.Linq;
using Xunit;

/// <summary>The shipped tables, each read through its own loader, and the lookups the game makes on them.</summary>
public class DataTests
{
    /// <summary>
    /// Starts from a new install so every test reads the same freshly loaded tables.
    /// </summary>
    static void LoadAll()
    {
        Game.NewInstall();
        CatTable.LoadTable();
        TBItemTable.LoadTable();
        ProductTable.LoadTable();
        StageTable.LoadTable();
        BlockProbabilityTable.LoadTable();
    }

    [Fact]
    public void StageZeroServesSurvivalAndEveryStageHasGoalsMovesGoldAndBlockOdds()
    {
        LoadAll();
        // currentStage follows the play mode: normal mode is served stage 0, and stage mode starts
        // at stage 1.
        TBGamePlay.GamePlayMode = TBGameMode.normal;
        Assert.Equal(0, StageTable.currentStage.id);
        TBGamePlay.GamePlayMode = TBGameMode.stage;
        Assert.Equal(1, StageTable.currentStage.id);

        // Passing the last one is StageTests'.
        int last = StageTable.stageDatas.Keys.Max();
        // Stage 0 is left out, since it is the one normal mode uses and the stage goals don't
        // apply to it.
        Assert.All(StageTable.stageDatas.Values.Where(s => s.id > 0), s => Assert.True(s.actionCount > 0 && s.rewardGold > 0 && s.goalDatas.Any(g => g.count > 0 && g.color != TBBlockColorName.NONE)));
        // There is one odds row per stage id, with no gap. With a highest stage of 3, the ids must
        // read 0, 1, 2, 3.
        Assert.Equal(Enumerable.Range(0, last + 1), BlockProbabilityTable.blockProbabilityDatas.Select(b => b.id));
        // Every stage, stage 0 included, must link to an odds row holding 23 entries.
        Assert.All(StageTable.stageDatas.Values, s => Assert.Equal(23, s.blockProbability.probabilitys.Count));
    }

    [Fact]
    public void EachStoreTabListsItsProducts()
    {
        LoadAll();
        Assert.All(ProductTable.products.Values, p => Assert.False(string.IsNullOrEmpty(p.inappId_google) || string.IsNullOrEmpty(p.inappId_apple)));
        Assert.NotEmpty(ProductTable.GetProductList(TBProductType.Gold));
        // Every product on the gold tab must be consumable and reward gold alone.
        Assert.All(ProductTable.GetProductList(TBProductType.Gold), p => Assert.True(p.consumble && p.rewardItems.All(r => r.reward_type == (int)TBItemType.Gold)));

        ProductData cat = Assert.Single(ProductTable.GetProductList(TBProductType.Cat));
        Assert.Contains(cat.rewardItems, r => r.reward_type == (int)TBItemType.Cat && CatTable.catDatas.ContainsKey(r.reward_value));
        // Looking a product up by its Google id returns the same instance that the tab list holds.
        Assert.Same(cat, ProductTable.GetProductData(cat.inappId_google));

        ProductData special = Assert.Single(ProductTable.GetProductList(TBProductType.Special));
        Assert.False(special.consumble);
        // Buying the non-consumable special product turns on the remove-ads flag and marks it
        // purchased.
        special.Buy();
        Assert.True(TBVariable.IsRemoveAD && special.IsProductPurchased());
    }

    [Fact]
    public void EveryRoundItemHasAPriceAndEveryNameATerm()
    {
        LoadAll();
        var items = new[] { TBItem.ItemType.Eraser_Row, TBItem.ItemType.Eraser_Col, TBItem.ItemType.Paint, TBItem.ItemType.Clock, TBItem.ItemType.Remove };
        Assert.All(items, t => Assert.True(TBItemTable.itemDatas[t].price > 0 && TBItemTable.itemDatas[t].increasePrice > 0));

        // Builds pairs of looked-up text and term key. A looked-up text equal to its own key
        // counts as an unresolved term, so every pair must differ.
        var terms = CatTable.catDatas.Values.SelectMany(c => new[] { (c.name, "Cat_name_" + c.id), (c.skillDesc, "Cat_buff_" + c.id), (c.lockDesc, "Cat_lock_" + c.id) })
            .Concat(ProductTable.products.Values.SelectMany(p => new[] { (p.name, "product_name_" + p.id), (p.desc, "product_desc_" + p.id) }))
            .Concat(items.Select(t => (I2.Loc.ScriptLocalization.Get(t + "_Hint"), t + "_Hint")))
            .Concat(System.Enum.GetNames(typeof(TBGameOverType)).Select(n => (I2.Loc.ScriptLocalization.Get(n), n)));
        Assert.All(terms, t => Assert.NotEqual(t.Item2, t.Item1));
    }
}
