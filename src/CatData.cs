/*
 * Holds one cat's stats read from a JSON row, keeping numeric values in CSecureVar wrappers behind
 * plain properties. Name and description text come from localization keys built from the id, and
 * the icon and Spine skeleton load from Resources paths built the same way. Equip, selection and
 * ownership are answered from CatTable's state. Lock state compares the player's play counts and
 * normal-mode high score against the row's thresholds.
 */
using Spine.Unity;
using I2.Loc;
using SGuard;
using UnityEngine;
using System;

public class CatData : Nullable
{
    #region 필드(CSecureVar로 보안 처리)
    SGuard.CSecureVar<int> se_id = new CSecureVar<int>();
    SGuard.CSecureVar<float> se_buff_gold = new CSecureVar<float>();
    SGuard.CSecureVar<float> se_buff_score = new CSecureVar<float>();
    SGuard.CSecureVar<float> se_buff_combo = new CSecureVar<float>();
    SGuard.CSecureVar<float> se_buff_speed = new CSecureVar<float>();
    SGuard.CSecureVar<int> se_lock_playCount = new CSecureVar<int>();
    SGuard.CSecureVar<int> se_lock_highScore = new CSecureVar<int>();
    SGuard.CSecureVar<int> se_price_gold = new CSecureVar<int>();
    #endregion

    #region 생성자
    public CatData()
    {

    }
    public CatData(JSONObject data)
    {
        SetData(data);
    }
    #endregion

    #region 프로퍼티(getter, setter)
    public int id { get { return se_id.Get(); } set { se_id.Set(value); } }
    public string name { get { return ScriptLocalization.Get("Cat_name_" + id); } } // 로컬라이징
    public string desc { get { return ScriptLocalization.Get("Cat_desc_" + id); } } // 로컬라이징
    public string skillDesc
    {
        get
        {
            // Placeholder positions in the localized string map to gold {0}, score {1}, speed {2}
            // and action count {3}.
            return string.Format(ScriptLocalization.Get("Cat_buff_" + id), buff_gold, buff_score, buff_speed, buff_action_count);
        }
    }
    public string lockDesc
    {
        get
        {
            return string.Format(ScriptLocalization.Get("Cat_lock_" + id), lock_playCount, lock_highScore);
        }
    }
    public float buff_gold { get { return se_buff_gold.Get(); } set { se_buff_gold.Set(value); } }
    public float buff_score { get { return se_buff_score.Get(); } set { se_buff_score.Set(value); } }
    public float buff_action_count { get { return se_buff_combo.Get(); } set { se_buff_combo.Set(value); } }
    public float buff_speed { get { return se_buff_speed.Get(); } set { se_buff_speed.Set(value); } }
    public int lock_playCount { get { return se_lock_playCount.Get(); } set { se_lock_playCount.Set(value); } }
    public int lock_highScore { get { return se_lock_highScore.Get(); } set { se_lock_highScore.Set(value); } }
    public int price_gold { get { return se_price_gold.Get(); } set { se_price_gold.Set(value); } }
    public string product_key { get; private set; }
    public string model { get; private set; }
    public string icon { get; private set; }
    /// <summary>
    /// This is a reference comparison, so it is true only when this exact instance is the one
    /// CatTable holds as equipped.
    /// </summary>
    public bool isEquip { get { return CatTable.equipCat == this; } }
    public bool isSelect { get { return CatTable.selectCat == this; } }
    /// <summary>
    /// A cat stays locked while the combined normal and stage play count is below lock_playCount,
    /// or the normal high score is below lock_highScore. For example, 8 plays against a threshold
    /// of 10 stays locked whatever the score.
    /// </summary>
    public bool isLock { get { return TBVariable.playCount_Normal + TBVariable.playCount_Stage < lock_playCount || TBVariable.GetHighScore(TBGameMode.normal) < lock_highScore; } }
    public Sprite iconSprite
    {
        get
        {
            return (Sprite)Resources.Load("pat_icon/icon_pat_" + id, typeof(Sprite));
        }
    }
    public SkeletonDataAsset skeletonData
    {
        get
        {
            // The id is formatted to two digits, so id 3 loads "pat/fat_03/skeleton_SkeletonData".
            return (SkeletonDataAsset)Resources.Load(string.Format("pat/fat_{0:00}/skeleton_SkeletonData", id), typeof(SkeletonDataAsset));
        }
    }
    /// <summary>
    /// Id 0 counts as owned without consulting CatTable.
    /// </summary>
    public bool isOwne { get { if (id == 0) return true; return CatTable.isOwne(this); } }
    #endregion

    #region 함수
    public void SetData(JSONObject data)
    {
        // A null row leaves all current values unchanged.
        if (data == null)
            return;

        id = data.GetInt("id");
        buff_gold = data.GetFloat("buff_gold");
        buff_score = data.GetFloat("buff_score");
        // Both keys fill buff_action_count. When a row has both, the value from
        // "buff_action_count" is read second and wins.
        if (data.Get("buff_combo") != null)
            buff_action_count = data.GetFloat("buff_combo");
        if (data.Get("buff_action_count") != null)
            buff_action_count = data.GetFloat("buff_action_count");
        buff_speed = data.GetFloat("buff_speed");
        lock_playCount = data.GetInt("lock_playCount");
        lock_highScore = data.GetInt("lock_highScore");
        price_gold = data.GetInt("price_gold");
        product_key = data.GetString("product_key");
        model = data.GetString("model");
        icon = data.GetString("icon");
    }

    public void Buy()
    {
        CatTable.AddOwneCat(this);
    }
    #endregion
}
