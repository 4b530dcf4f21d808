using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>The game's own rules that need no frame loop: saves, owned cats, table decoding.</summary>
public class LogicTests
{
    [Fact]
    public void VariablesSurviveExportAndImport()
    {
        Game.NewInstall();
        TBVariable.hasGold = 1234;
        TBVariable.playCount_Normal = 7;
        TBVariable.currentStageID = 12;
        TBVariable.IsRemoveAD = true;
        TBVariable.IsGetJapan = true;
        TBVariable.SetHighScore(TBGameMode.normal, 900);
        TBVariable.SetHighScore(TBGameMode.stage, 5000); // only the survival (normal) best is kept
        TBVariable.adShowTime = Timef.time;
        TBVariable.adShowCount = 3;
        TBVariable.playTime = new DateTime(2020, 1, 3, 14, 5, 9);
        string json = TBVariable.ExportData().ToString();

        Game.NewInstall();
        Assert.Equal(500, TBVariable.hasGold);
        TBVariable.ImportData(new JSONObject(json));

        Assert.Equal(new[] { 1234, 900, 7, 12, 3 }, new[] { TBVariable.hasGold, TBVariable.highScore_Survival, TBVariable.playCount_Normal, TBVariable.currentStageID, TBVariable.adShowCount });
        Assert.True(TBVariable.IsRemoveAD && TBVariable.IsGetJapan);
        Assert.Equal(new[] { 1234, 900, 12, 3, 1 }, new[] { "hasGold", "highScore_Survival", "currentStageID", "ShowADCount", "IsGetJapan" }.Select(k => PlayerPrefs.GetInt(k)));
        Assert.Equal("20200103140509", PlayerPrefs.GetString("PlayTime"));

        TBVariable.ImportData(new JSONObject("{\"currentStageID\":0}"));
        Assert.Equal(1, TBVariable.currentStageID);
        Assert.Equal(1234, TBVariable.hasGold);
    }

    [Fact]
    public void OwnedCatsSurviveExportAndImport()
    {
        Game.NewInstall();
        CatTable.ImportData(new JSONObject("{\"owneCatIds\":\"1//2/2/x\",\"selectCatID\":2,\"equipCatID\":1}"));
        Assert.Equal(new[] { 1, 2 }, CatTable.owneCatIds);
        Assert.Equal((2, 1), (PlayerPrefs.GetInt("selectCat"), PlayerPrefs.GetInt("equipCat")));
        CatTable.AddOwneCat(new CatData { id = 3 });
        CatTable.AddOwneCat(new CatData { id = 3 });
        Assert.Equal("1/2/3", PlayerPrefs.GetString("owneCatIds"));
        string json = CatTable.ExportData().ToString();

        Game.NewInstall();
        CatTable.ImportData(new JSONObject(json));
        Assert.Equal(new[] { 1, 2, 3 }, CatTable.owneCatIds);
        CatTable.ImportData(new JSONObject("{\"equipCatID\":3}"));
        Assert.Equal((2, 3), (CatTable.selectCatID, CatTable.equipCatID));
        Assert.Equal(new[] { 1, 2, 3 }, CatTable.owneCatIds);

        CatTable.owneCatIds.Clear();
        CatTable.SaveOwneInfo();
        Assert.Equal("", PlayerPrefs.GetString("owneCatIds"));
    }

    [Fact]
    public void StageTableReadsAnEncryptedTsv()
    {
        // A .bytes file is found before the shipped stage.txt under the same Resources path.
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Table", "stage.bytes");
        string tsv = "id\tgoal_1_color\tgoal_1_count\tgoal_2_color\tgoal_2_count\taction_count\treward_gold\r\n0\t\t0\t\t0\t0\t0\r\n1\tPink\t4\tGray2\t2\t15\t70\r\n";
        File.WriteAllText(file, Convert.ToBase64String(Aes.Encrypt(Encoding.UTF8.GetBytes(tsv), Aes.Type.Simple)));
        try
        {
            Game.NewInstall();
            StageTable.LoadTable();
            Assert.Equal(2, StageTable.stageDatas.Count);
            StageData stage = StageTable.stageDatas[1];
            Assert.Equal(new[] { TBBlockColorName.PINK, TBBlockColorName.GRAY2, TBBlockColorName.NONE }, stage.goalDatas.Select(g => g.color));
            Assert.Equal(new[] { 4, 2, 0 }, stage.goalDatas.Select(g => g.count));
            Assert.Equal((15, 70), (stage.actionCount, stage.rewardGold));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
