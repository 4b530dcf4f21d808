/*
 * Fills the popup's reward slots from the product table and closes the popup through the game
 * controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class ADRewardListPopup : MonoBehaviour
{
    /// <summary>
    /// 오브젝트
    /// </summary>
    public List<ADRewardObject> rewardObjs = new List<ADRewardObject>();

    public void ShowList()
    {
        // Slot i shows product i, so rewardObjs needs at least as many entries as
        // ADProductTable.products; extra slots keep their old data.
        for (int i = 0; i < ADProductTable.products.Count; ++i)
        {
            rewardObjs[i].SetData(ADProductTable.products[i]);
        }
    }


    public void OnClickCloseButton()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString(), false);
        TBGameController.instance.OnCloseButtonPressed();
    }
}
