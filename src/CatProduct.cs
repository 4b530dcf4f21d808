/*
 * One cat slot in a list: SetData stores a CatData and ApplyData draws it, showing the icon (gray
 * when not owned), a selection marker and an equipped marker. Without data the slot hides itself.
 * A click plays a sound and passes the data to CatTable.SelectCat.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class CatProduct : MonoBehaviour
{
    /// <summary>
    /// 아이콘 이미지
    /// </summary>
    public Image productImg;
    /// <summary>
    /// 선택하니?
    /// </summary>
    public SkeletonGraphic selectObj;
    /// <summary>
    /// 장착 중이니?
    /// </summary>
    public GameObject equipObj;

    private CatData mData;

    public void SetData(CatData data)
    {
        mData = data;
    }

    public void ApplyData()
    {
        if (mData)
        {
            gameObject.SetActive(true);
            productImg.sprite = mData.iconSprite;

            productImg.color = (mData.isOwne ? Color.white : Color.gray);
            productImg.SetNativeSize();

            if (selectObj)
            {
                // The "start" animation, followed by looping "idle", plays only when the marker
                // goes from hidden to shown, so refreshing an already selected slot does not
                // restart it.
                if (!selectObj.gameObject.activeSelf && mData.isSelect == true)
                {
                    selectObj.AnimationState.SetAnimation(0, "start", false);
                    selectObj.AnimationState.AddAnimation(0, "idle", true, 0);
                }
                selectObj.gameObject.SetActive(mData.isSelect);
            }
            if (equipObj)
            {
                equipObj.SetActive(mData.isEquip);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
        if (mData == null) return;

        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString(), false);
        CatTable.SelectCat(mData);
    }
}
