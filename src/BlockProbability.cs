/*
 * Holds one row of the block probability table used after a game clear: an id and 23 values read
 * from columns block_0 to block_22, each kept in a CSecureVar. The parameterless constructor
 * leaves an empty list and the default id.
 */
using System.Collections.Generic;
using SGuard;

// 게임 클리어 후 블럭 확률 테이블 
public class BlockProbability : Nullable
{
    private CSecureVar<int> se_id = new CSecureVar<int>();

    public BlockProbability()
    {
        SetData();
    }

    public BlockProbability(JSONObject data)
    {
        SetData(data);
    }

    public int id
    {
        get
        {
            return se_id.Get();
        }
        private set
        {
            se_id.Set(value);
        }
    }

    public List<CSecureVar<int>> probabilitys { get; private set; }

    public void SetData(JSONObject data = null)
    {
        probabilitys = new List<CSecureVar<int>>();

        if (data == null)
            return;

        id = data.GetInt("id");

        for (int i = 0; i < 23; ++i)
        {
            int prob = data.GetInt($"block_{i}");
            probabilitys.Add(new CSecureVar<int>(prob));
        }
    }
}
