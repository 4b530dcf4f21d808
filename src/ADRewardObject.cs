using UnityEngine;
using UnityEngine.UI;

public class ADRewardObject : MonoBehaviour
{
    /// <summary>
    /// 선택 스프라이트
    /// </summary>
    public Sprite selectSprite;
    /// <summary>
    /// 선택되지 않은 스프라이트
    /// </summary>
    public Sprite noneSprite;
    /// <summary>
    /// 테두리
    /// </summary>
    public Image frame;
    /// <summary>
    /// 현재 보상 ID
    /// </summary>
    public Text id;
    /// <summary>
    /// 보상 금액
    /// </summary>
    public Text price;

    /// <summary>
    /// 보상 데이터
    /// </summary>
    public ADProduct data
    {
        get;
        private set;
    }

    /// <summary>
    /// 보상 데이터 셋팅
    /// </summary>
    /// <param name="data"></param>
    public void SetData(ADProduct data)
    {
        this.data = data;
        Refresh();
    }

    /// <summary>
    /// 리프레시
    /// </summary>
    public void Refresh()
    {
        // With no data, the previous sprite and texts stay as they are.
        if (data != null)
        {
            // The highlight uses reference equality, so it needs the same instance the table
            // returns.
            frame.sprite = (data == ADProductTable.GetCurrentProduct()) ? selectSprite : noneSprite;
            id.text = data.id.ToString();
            price.text = data.rewardItem.reward_value.ToString();
        }
    }
}
