/*
 * Checks rules that need no frame loop: the owned-cat list through import, save and export, secure
 * variables holding large unsigned values, and the stage table read from an encrypted file. Each
 * test starts from a new install. The stage test writes its file before loading and deletes it in
 * finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>The game's own rules that need no frame loop: owned cats, table decoding, secure variables.</summary>
public class LogicTests
{
    [Fact]
    public void OwnedCatsSurviveExportAndImport()
    {
        Game.NewInstall();
        // The slash list drops the empty part, the repeated 2 and the non-numeric x, leaving 1 and
        // 2. The select and equip ids are also written to PlayerPrefs.
        CatTable.ImportData(new JSONObject("{\"owneCatIds\":\"1//2/2/x\",\"selectCatID\":2,\"equipCatID\":1}"));
        Assert.Equal(new[] { 1, 2 }, CatTable.owneCatIds);
        Assert.Equal((2, 1), (PlayerPrefs.GetInt("selectCat"), PlayerPrefs.GetInt("equipCat")));
        CatTable.AddOwneCat(new CatData { id = 3 });
        // Adding cat 3 twice keeps one copy, so the saved list reads 1/2/3.
        CatTable.AddOwneCat(new CatData { id = 3 });
        Assert.Equal("1/2/3", PlayerPrefs.GetString("owneCatIds"));
        string json = CatTable.ExportData().ToString();

        Game.NewInstall();
        CatTable.ImportData(new JSONObject(json));
        Assert.Equal(new[] { 1, 2, 3 }, CatTable.owneCatIds);
        // An import carrying only equipCatID changes that field alone. selectCatID stays 2 and the
        // list stays 1, 2, 3.
        CatTable.ImportData(new JSONObject("{\"equipCatID\":3}"));
        Assert.Equal((2, 3), (CatTable.selectCatID, CatTable.equipCatID));
        Assert.Equal(new[] { 1, 2, 3 }, CatTable.owneCatIds);

        CatTable.owneCatIds.Clear();
        // An emptied list is saved as an empty string.
        CatTable.SaveOwneInfo();
        Assert.Equal("", PlayerPrefs.GetString("owneCatIds"));
    }

    [Fact]
    public void SecureVarsReadBackUnsignedValuesAboveTheSignedMaximum()
    {
        // Both values lie above their size's signed maximum (32767 and 2147483647) and must read
        // back unchanged.
        Assert.Equal((ushort)40000, new SGuard.CSecureVar<ushort>(40000).Get());
        Assert.Equal(3000000000u, new SGuard.CSecureVar<uint>(3000000000u).Get());
    }

    [Fact]
    public void StageTableReadsAnEncryptedTsv()
    {
        // A .bytes file is found before the shipped stage.txt under the same Resources path.
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Table", "stage.bytes");
        // Rows end in CRLF. Row 1 fills two goals, so its third goal reads NONE with count 0.
        string tsv = "id\tgoal_1_color\tgoal_1_count\tgoal_2_color\tgoal_2_count\taction_count\treward_gold\r\n0\t\t0\t\t0\t0\t0\r\n1\tPink\t4\tGray2\t2\t15\t70\r\n";
        // The file holds the Base64 of the UTF-8 text after Simple-type AES encryption.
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
