/*
 * Holds the stage definitions and tracks progress through them. StageTable.LoadTable decrypts the
 * stage resource once and keys each StageData by id. currentStageID is stored in TBVariable, and
 * ClearStage sends analytics events and advances the id until it points past the last stage. Each
 * StageData reads three goal slots, a move budget and a gold reward, and takes its block
 * probabilities from BlockProbabilityTable under the same id. PaymentReward scales the gold reward
 * by the equipped cat's bonus.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class StageData : Nullable
{
    /// <summary>
    /// Colour names from the table are parsed against this enum and then cast to TBBlockColorName
    /// by underlying value, so reordering entries changes which block colour each name maps to.
    /// </summary>
    public enum ColorName
    {
        White = 0,
        Blue,
        Gray,
        Brown,
        Mint,
        Yellow,
        Green,
        Orange,
        Red,
        Pink,
        Purple,
        Gray2,
        None
    }

    private SGuard.CSecureVar<int> se_id = new SGuard.CSecureVar<int>();

    public int id { get { return se_id.Get(); } private set { se_id.Set(value); } }

    [SerializeField]
    List<GoalData> mGoalDatas = new List<GoalData>();

    public List<GoalData> goalDatas { get { return mGoalDatas; } }

    private SGuard.CSecureVar<int> se_actionCount = new SGuard.CSecureVar<int>();

    public int actionCount { get { return se_actionCount.Get(); } private set { se_actionCount.Set(value); } }

    private SGuard.CSecureVar<int> se_rewardGold = new SGuard.CSecureVar<int>();

    public int rewardGold { get { return se_rewardGold.Get(); } private set { se_rewardGold.Set(value); } }

    /// <summary>
    /// Requires BlockProbabilityTable to hold an entry for this id; the dictionary indexer throws
    /// otherwise.
    /// </summary>
    public BlockProbability blockProbability { get { return BlockProbabilityTable.blockProbabilityDatas[id]; } }

    public struct GoalData
    {
        public TBBlockColorName color;

        public SGuard.CSecureVar<int> se_count;
        public int count
        {
            get
            {
                return se_count.Get();
            }
        }
    }

    public StageData()
    {
        SetData();
    }

    public StageData(JSONObject data)
    {
        SetData(data);
    }

    public void SetData(JSONObject data = null)
    {
        if (data == null)
        {
            return;
        }

        id = data.GetInt("id");

        // Each call appends three goals, read from columns goal_1 to goal_3; an empty colour
        // column gives NONE.
        for (int i = 1; i < 4; i++)
        {
            GoalData tmpGoalData = new GoalData();

            string color = data.GetString(string.Format("goal_{0}_color", i));

            if (string.IsNullOrEmpty(color))
            {
                tmpGoalData.color = TBBlockColorName.NONE;
            }
            else
            {
                tmpGoalData.color = (TBBlockColorName)Util.Parse<ColorName>(color);
            }

            tmpGoalData.se_count = new SGuard.CSecureVar<int>(data.GetInt(string.Format("goal_{0}_count", i)));

            mGoalDatas.Add(tmpGoalData);
        }

        actionCount = data.GetInt("action_count");

        rewardGold = data.GetInt("reward_gold");
    }

    public void PaymentReward()
    {
        // Gold is scaled by the equipped cat's percentage and rounded down, e.g. 33 gold with
        // buff_gold 15 gives floor(37.95) = 37. An equipped cat must exist for this to run.
        TBVariable.hasGold = TBVariable.hasGold + Mathf.FloorToInt(rewardGold * ((CatTable.equipCat.buff_gold / 100f) + 1));
    }
}

public class StageTable
{
    public static bool isLoadTable = false;

    static Dictionary<int, StageData> s_stageDatas = new Dictionary<int, StageData>();

    public static Dictionary<int, StageData> stageDatas { get { return s_stageDatas; } }

    public static int currentStageID { get { return TBVariable.currentStageID; } set { TBVariable.currentStageID = value; } }

    public static StageData currentStage
    {
        get
        {
            // Outside stage mode the entry with id 0 is used.
            if (TBGamePlay.GamePlayMode != TBGameMode.stage)
            {
                return stageDatas[0];
            }

            if (stageDatas.ContainsKey(currentStageID))
            {
                return stageDatas[currentStageID];
            }

            // After the last stage is cleared the id points one past the end, e.g. with stages 1
            // to 50 and id 51, so the last stage is returned.
            return stageDatas[currentStageID - 1];
        }
    }

    /// <summary>
    /// 스테이지 모드를 클리어 했는지 확인.
    /// </summary>
    public static bool StageComplete()
    {
        return !stageDatas.ContainsKey(currentStageID);
    }

    /// <summary>
    /// 스테이지를 클리어하고 다음 스테이지를 셋팅.
    /// </summary>
    public static bool ClearStage()
    {
        // 현재 스테이지ID로 찾은 스테이지가 없으면 Stage가 끝났다는 의미. 
        if (StageComplete())
        {
            // Once the stages are finished this returns false and leaves the id unchanged.
            return false;
        }
        else
        {
            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Ids are zero-padded to three digits, e.g. stage 7 sends StageClear_007.
                // Retention is sent for stages 1 to 10 and then for every fifth stage, e.g. 15 but
                // not 12.
                AdBrixPluginIOS.FirstTimeExperience(string.Format("StageClear_{0:000}", currentStageID));
                if (currentStageID <= 10 || currentStageID % 5 == 0)
                {
                    AdBrixPluginIOS.Retention(string.Format("StageClear_{0:000}", currentStageID));
                }
            }
            else
            {
                IgaworksUnityAOS.IgaworksUnityPluginAOS.Adbrix.firstTimeExperience(string.Format("StageClear_{0:000}", currentStageID));
                if (currentStageID <= 10 || currentStageID % 5 == 0)
                {
                    IgaworksUnityAOS.IgaworksUnityPluginAOS.Adbrix.retention(string.Format("StageClear_{0:000}", currentStageID));
                }
            }
            
        }

        // Advancing can push the id past the last stage, which StageComplete then reports.
        currentStageID++;
        
        return true;
    }

    public static void LoadTable()
    {
        if (!isLoadTable)
        {
            TextAsset textAsset = Resources.Load<TextAsset>("Table/stage");
            //Aes 복호화
            byte[] bytes;
            Aes.Decrypt(System.Convert.FromBase64String(textAsset.text), Aes.Type.Simple, out bytes);

            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("{");
            strBuilder.Append(string.Format("\"stage\" : {0}", JSONObject.TsvToJson(Encoding.UTF8.GetString(bytes))));
            strBuilder.Append("}");
            JSONObject root = new JSONObject(strBuilder.ToString());
            List<JSONObject> list = root.GetJSONList("stage");
            s_stageDatas.Clear();

            for (int i = 0; i < list.Count; i++)
            {
                StageData itemData = new StageData(list[i]);
                s_stageDatas.Add(itemData.id, itemData);
            }

            isLoadTable = true;
        }
    }
}
