/*
 * Keeps the game's persistent player state as static properties backed by Unity PlayerPrefs.
 * Integer counters live in CSecureVar<int> fields loaded from PlayerPrefs when the class is first
 * used; their getters read only the wrapper, and their setters update both the wrapper and the
 * matching PlayerPrefs key so the value survives the next launch. Flags and a few values are read
 * straight from PlayerPrefs on every access. Dates are stored as "yyyyMMddHHmmss" strings in
 * invariant culture and parsed back with ParseExact. ExportData collects a subset into a
 * JSONObject, and ImportData pushes present keys back through the same setters, so imported values
 * are persisted as well.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SA.Common.Pattern;
using SGuard;
using UnityEngine;
using UnityEngine.Advertisements;

public class TBVariable
{
    public const int BLOCK_SCORE = 30;

    /// <summary>
    /// When UM_GameServiceManager reports a connection, its player's id is used; otherwise the
    /// device identifier is returned, so the same player can yield different ids depending on
    /// connection state.
    /// </summary>
    public static string userId
    {
        get
        {
            if (UM_GameServiceManager.Instance.IsConnected) {
                return UM_GameServiceManager.Instance.Player.PlayerId;
            }

            return SystemInfo.deviceUniqueIdentifier;
        }
    }
    
    public static int lounchCount
    {
        get { return se_lounchCount.Get(); }
        // The value is clamped to 0..1000000000 before both writes, so memory and PlayerPrefs
        // agree; for example, setting -5 stores 0.
        set
        {
            se_lounchCount.Set(Mathf.Clamp(value, 0, 1000000000));
            PlayerPrefs.SetInt("lounchCount", Mathf.Clamp(value, 0, 1000000000));
        }
    }

    public static int highScore_Survival
    {
        get { return se_highScore_Survival.Get(); }
        // Unlike lounchCount, no clamping is applied, so any int, including a lower score,
        // replaces the stored one.
        set
        {
            se_highScore_Survival.Set(value);
            PlayerPrefs.SetInt("highScore_Survival", value);
        }
    }

    /// <summary>
    /// Only the survival (normal) mode is stored; other modes are ignored here.
    /// </summary>
    public static void SetHighScore(TBGameMode mode, int value)
    {
        switch (mode)
        {
            case TBGameMode.normal:
                highScore_Survival = value;
                break;
        }
    }

    /// <summary>
    /// The mode is ignored; every mode reads the survival high score.
    /// </summary>
    public static int GetHighScore(TBGameMode mode)
    {
        return highScore_Survival;
    }

    /// <summary>
    /// Starts at 500 when PlayerPrefs has no "hasGold" key (see the field initializer below).
    /// </summary>
    public static int hasGold
    {
        get { return se_hasGold.Get(); }
        set
        {
            se_hasGold.Set(value);
            PlayerPrefs.SetInt("hasGold", value);
        }
    }

    public static int playCount_Normal
    {
        get { return se_playCount_Normal.Get(); }
        set
        {
            se_playCount_Normal.Set(value);
            PlayerPrefs.SetInt("playCount_Normal", value);
        }
    }

    public static int playCount_Stage
    {
        get { return se_playCount_Stage.Get(); }
        set
        {
            se_playCount_Stage.Set(value);
            PlayerPrefs.SetInt("playCount_Stage", value);
        }
    }

    public static bool IsLockRankMode
    {
        get { return false; }
    }
    
    public static int currentStageID
    {
        get { return se_currentStageID.Get(); }
        set
        {
            se_currentStageID.Set(value);
            PlayerPrefs.SetInt("currentStageID", value);
        }
    }

    /// <summary>
    /// Never written to PlayerPrefs, so it starts at 1 on every launch.
    /// </summary>
    public static int placeScore
    {
        get { return se_placeScore.Get(); }
        set
        {
            se_placeScore.Set(value);
        }
    }

    /// <summary>
    /// The setter persists under "ShowADTime", a different key from the property name; ExportData
    /// uses "adShowTime" instead.
    /// </summary>
    public static DateTime adShowTime
    {
        get { return m_adShowTime; }
        set
        {
            m_adShowTime = value;
            PlayerPrefs.SetString("ShowADTime", value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        }
    }
    
    /// <summary>
    /// Each of the three reward times is cached in its m_ field and persisted under a key equal to
    /// its property name, in the same date format.
    /// </summary>
    public static DateTime needHTRewardTime_1
    {
        get { return m_needHTRewardTime_1; }
        set
        {
            m_needHTRewardTime_1 = value;
            PlayerPrefs.SetString("needHTRewardTime_1", value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        }
    }
    
    public static DateTime needHTRewardTime_2
    {
        get { return m_needHTRewardTime_2; }
        set
        {
            m_needHTRewardTime_2 = value;
            PlayerPrefs.SetString("needHTRewardTime_2", value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        }
    }
    
    public static DateTime needHTRewardTime_3
    {
        get { return m_needHTRewardTime_3; }
        set
        {
            m_needHTRewardTime_3 = value;
            PlayerPrefs.SetString("needHTRewardTime_3", value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        }
    }

    public static int adShowCount
    {
        get
        {
            // The count resets when the date differs from the last ad's date.
            if (adShowTime.Date != Timef.time.Date && se_adShowCount.Get() != 0) {
                // The reset goes through the setter, so PlayerPrefs is zeroed too. The nonzero
                // check avoids a repeated write on later reads the same day. Example: last ad at
                // 23:50 yesterday with count 3; today's first read writes 0 and returns 0.
                // adShowTime itself is not changed here.
                adShowCount = 0;
            }
            return se_adShowCount.Get();
        }

        set
        {
            se_adShowCount.Set(value);
            PlayerPrefs.SetInt("ShowADCount", value);
        }
    }
    
    /// <summary>
    /// An int rather than a bool, so values other than 0 and 1 are kept as given; it defaults to 0.
    /// </summary>
    public static int IsReviewWrite
    {
        get { return PlayerPrefs.GetInt("IsReviewWrite", 0);}
        set { PlayerPrefs.SetInt("IsReviewWrite", value);}
    }

    public static bool IsPushOn
    {
        // Defaults to on: a missing key reads as 1, which gives true.
        get { return PlayerPrefs.GetInt("IsPushOn", 1) == 1; }
        set { PlayerPrefs.SetInt("IsPushOn", value ? 1 : 0); }
    }
    
    public static bool isClickFaceBookClick
    {
        get { return PlayerPrefs.GetInt("isClickFaceBookClick", 0) == 1; }
        set { PlayerPrefs.SetInt("isClickFaceBookClick", value ? 1 : 0); }
    }

    public static bool IsRemoveAD
    {
        get { return PlayerPrefs.GetInt("IsRemoveAD", 0) == 1; }
        set { PlayerPrefs.SetInt("IsRemoveAD", value ? 1 : 0); }
    }

    public static bool IsShowGDPR
    {
        get { return PlayerPrefs.GetInt("IsShowGDPR", 0) == 1; }
        set { PlayerPrefs.SetInt("IsShowGDPR", value ? 1 : 0); }
    }

    public static bool IsGetJapan
    {
        get { return PlayerPrefs.GetInt("IsGetJapan", 0) == 1; }
        set { PlayerPrefs.SetInt("IsGetJapan", value ? 1 : 0); }
    }

    public static bool IsLockOpen
    {
        get { return PlayerPrefs.GetInt("IsLockOpen", 0) == 1; }
        set { PlayerPrefs.SetInt("IsLockOpen", value ? 1 : 0); }
    }

    public static bool IsShowPetBuyPopup
    {
        get { return PlayerPrefs.GetInt("IsShowPetBuyPopup", 0) == 1; }
        set { PlayerPrefs.SetInt("IsShowPetBuyPopup", value ? 1 : 0); }
    }
    
    public static bool IsShowBuyPopup_1
    {
        get { return PlayerPrefs.GetInt("IsShowBuyPopup_1", 0) == 1; }
        set { PlayerPrefs.SetInt("IsShowBuyPopup_1", value ? 1 : 0); }
    }
    
    public static bool IsShowBuyPopup_2
    {
        get { return PlayerPrefs.GetInt("IsShowBuyPopup_2", 0) == 1; }
        set { PlayerPrefs.SetInt("IsShowBuyPopup_2", value ? 1 : 0); }
    }
    
    public static bool IsShowBuyPopup_3
    {
        get { return PlayerPrefs.GetInt("IsShowBuyPopup_3", 0) == 1; }
        set { PlayerPrefs.SetInt("IsShowBuyPopup_3", value ? 1 : 0); }
    }
    
    /// <summary>
    /// Not cached; every read parses PlayerPrefs. A missing key yields 1 January of year 1000. A
    /// stored string that does not match the format makes ParseExact throw.
    /// </summary>
    public static DateTime playTime
    {
        get
        {
            string timeStr = PlayerPrefs.GetString("PlayTime", new DateTime(1000,1,1).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            return DateTime.ParseExact(timeStr, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
        set
        {
            PlayerPrefs.SetString("PlayTime", value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        }
    }
    
    /// <summary>
    /// These initializers read PlayerPrefs once, at type initialization; later external changes to
    /// the same keys are not picked up until the next run. Defaults differ: gold starts at 500 and
    /// the stage id at 1.
    /// </summary>
    private static CSecureVar<int> se_lounchCount = new CSecureVar<int>(PlayerPrefs.GetInt("lounchCount", 0));
    private static CSecureVar<int> se_highScore_Survival = new CSecureVar<int>(PlayerPrefs.GetInt("highScore_Survival", 0));
    private static CSecureVar<int> se_hasGold = new CSecureVar<int>(PlayerPrefs.GetInt("hasGold", 500));
    private static CSecureVar<int> se_playCount_Normal = new CSecureVar<int>(PlayerPrefs.GetInt("playCount_Normal", 0));
    private static CSecureVar<int> se_playCount_Stage = new CSecureVar<int>(PlayerPrefs.GetInt("playCount_Stage", 0));
    private static CSecureVar<int> se_currentStageID = new CSecureVar<int>(PlayerPrefs.GetInt("currentStageID", 1));
    private static CSecureVar<int> se_placeScore = new CSecureVar<int>(1);

    /// <summary>
    /// With no stored key, the ad time defaults to two hours before Timef.time and each reward time
    /// to one day before it. A stored string in another format throws here, during type
    /// initialization.
    /// </summary>
    private static DateTime m_adShowTime = DateTime.ParseExact(PlayerPrefs.GetString("ShowADTime", Timef.time.AddHours(-2).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
    private static DateTime m_needHTRewardTime_1 = DateTime.ParseExact(PlayerPrefs.GetString("needHTRewardTime_1", Timef.time.AddDays(-1).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
    private static DateTime m_needHTRewardTime_2 = DateTime.ParseExact(PlayerPrefs.GetString("needHTRewardTime_2", Timef.time.AddDays(-1).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
    private static DateTime m_needHTRewardTime_3 = DateTime.ParseExact(PlayerPrefs.GetString("needHTRewardTime_3", Timef.time.AddDays(-1).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
    
    private static CSecureVar<int> se_adShowCount = new CSecureVar<int>(PlayerPrefs.GetInt("ShowADCount", 0));
    public static string AppStoreURL = "https://itunes.apple.com/app/idYOUR_APP_ID?mt=8";
    public static string PlayStoreURL = "market://details?id=YOUR_PACKAGE_NAME";
    /// <summary>
    /// playCount is a plain in-memory counter that is not persisted and starts at 0 each run.
    /// </summary>
    public static int playCount = 0;
    /// <summary>
    /// Holds the last time given to SetSeverPlayTime; until then it is 1 January of year 1000, the
    /// same marker playTime uses when unset.
    /// </summary>
    public static DateTime severPlayTime = new DateTime(1000, 1, 1);

    /// <summary>
    /// Values are read through the getters, so reading adShowCount here can reset the daily count
    /// first. IsGetJapan is exported under "IsGetJapan2". IsPushOn, IsShowGDPR, the IsShowBuyPopup
    /// flags and placeScore are not included. Dates are written as format strings, not DateTime
    /// objects.
    /// </summary>
    public static JSONObject ExportData()
    {
        Dictionary<string, object> parameter = new Dictionary<string, object>();
        parameter.Add("lounchCount", lounchCount);
        parameter.Add("highScore_Survival", highScore_Survival);
        parameter.Add("hasGold", hasGold);
        parameter.Add("playCount_Normal", playCount_Normal);
        parameter.Add("playCount_Stage", playCount_Stage);
        parameter.Add("isClickFaceBookClick", isClickFaceBookClick);
        parameter.Add("IsRemoveAD", IsRemoveAD);
        parameter.Add("playTime", playTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        parameter.Add("adShowTime", adShowTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        parameter.Add("ShowADCount", adShowCount);
        parameter.Add("currentStageID", currentStageID);
        parameter.Add("IsReviewWrite", IsReviewWrite); 
        parameter.Add("IsGetJapan2", IsGetJapan);
        parameter.Add("IsLockOpen", IsLockOpen);
        parameter.Add("IsShowPetBuyPopup", IsShowPetBuyPopup);
        parameter.Add("needHTRewardTime_1", needHTRewardTime_1.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        parameter.Add("needHTRewardTime_2", needHTRewardTime_2.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        parameter.Add("needHTRewardTime_3", needHTRewardTime_3.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        
        return new JSONObject(parameter);
    }

    /// <summary>
    /// Each key is applied only if present, so missing keys keep their current values. Every
    /// assignment goes through a setter and is persisted. If a date string fails ParseExact, the
    /// exception leaves earlier keys applied and later ones untouched.
    /// </summary>
    public static void ImportData(JSONObject data)
    {
        if (data == null) return;
        if (data.Get("lounchCount") != null) lounchCount = data.GetInt("lounchCount");
        if (data.Get("highScore_Survival") != null) highScore_Survival = data.GetInt("highScore_Survival");
        if (data.Get("hasGold") != null) hasGold = data.GetInt("hasGold");
        if (data.Get("playCount_Normal") != null) playCount_Normal = data.GetInt("playCount_Normal");
        // Reads "IsGetJapan2" to match the key ExportData writes.
        if (data.Get("IsGetJapan2") != null) IsGetJapan = data.GetBoolean("IsGetJapan2");
        if (data.Get("playCount_Stage") != null) playCount_Stage = data.GetInt("playCount_Stage");
        if (data.Get("isClickFaceBookClick") != null) isClickFaceBookClick = data.GetBoolean("isClickFaceBookClick");
        if (data.Get("IsRemoveAD") != null) IsRemoveAD = data.GetBoolean("IsRemoveAD");
        if (data.Get("IsReviewWrite") != null) IsReviewWrite = data.GetInt("IsReviewWrite");
        if (data.Get("IsLockOpen") != null) IsLockOpen = data.GetBoolean("IsLockOpen");
        if (data.Get("IsShowPetBuyPopup") != null) IsShowPetBuyPopup = data.GetBoolean("IsShowPetBuyPopup");
        
        if (data.Get("playTime") != null)
            playTime = DateTime.ParseExact(data.GetString("playTime"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        if (data.Get("adShowTime") != null)
            adShowTime = DateTime.ParseExact(data.GetString("adShowTime"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        // Applied after adShowTime, but the setter does not check the date; the next read of
        // adShowCount compares against the imported time.
        if (data.Get("ShowADCount") != null)             adShowCount = data.GetInt("ShowADCount");
        if (data.Get("needHTRewardTime_1") != null)
            needHTRewardTime_1 = DateTime.ParseExact(data.GetString("needHTRewardTime_1"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        if (data.Get("needHTRewardTime_2") != null)
            needHTRewardTime_2 = DateTime.ParseExact(data.GetString("needHTRewardTime_2"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        if (data.Get("needHTRewardTime_3") != null)
            needHTRewardTime_3 = DateTime.ParseExact(data.GetString("needHTRewardTime_3"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        
        if (data.Get("currentStageID") != null)
        {
            currentStageID = data.GetInt("currentStageID");
            // A stage id of zero or less becomes 1, for example 0 becomes 1. The setter runs a
            // second time, so PlayerPrefs ends with 1 as well.
            if (currentStageID <= 0) currentStageID = 1;
        }
    }

    /// <summary>
    /// Only the in-memory severPlayTime is updated; nothing is written to PlayerPrefs. The
    /// "playTime" value uses the same format as ImportData and throws on a mismatch.
    /// </summary>
    public static void SetSeverPlayTime(JSONObject data)
    {
        if (data == null) return;
        if (data.Get("playTime") != null)
            severPlayTime = DateTime.ParseExact(data.GetString("playTime"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
    }
}
