/// <summary>
/// Pairs a reward type code with its value, both held in CSecureVar wrappers behind int properties.
/// It is built either from a JSON object's reward_type and reward_value fields or from two ints; a
/// null object leaves both fields unset.
/// </summary>
public class TBRewardItem
{
    private SGuard.CSecureVar<int> se_reward_type = new SGuard.CSecureVar<int>();
    private SGuard.CSecureVar<int> se_reward_value = new SGuard.CSecureVar<int>();

    public int reward_type { get { return se_reward_type.Get(); } set { se_reward_type.Set(value); } }
    public int reward_value { get { return se_reward_value.Get(); } set { se_reward_value.Set(value); } }

    public TBRewardItem(JSONObject data = null)
    {
        SetData(data);
    }

    public TBRewardItem(int reward_type, int reward_value)
    {
        this.reward_type = reward_type;
        this.reward_value = reward_value;
    }

    public void SetData(JSONObject data)
    {
        if (data == null)
        {
            return;
        }

        reward_type = data.GetInt("reward_type");

        reward_value = data.GetInt("reward_value");
    }
}
