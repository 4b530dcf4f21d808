/*
 * Redeems the coupon code typed into the input field and reports the outcome in a popup. When the
 * game service is connected, the code goes to RalvarenWebRequest.ConfirmCoupon, whose callback
 * refreshes the Title window, picks a localized message by result code, grants the reward on
 * success and shows an OK popup. Without a connection a login prompt appears instead, and its Yes
 * button connects. Both buttons do nothing while TBInputManager blocks input.
 */
using UnityEngine;
using UnityEngine.UI;

public class CouponPopup : MonoBehaviour {

    public InputField inputField;

    public void OnClickOK()
    {
        if (TBInputManager.instance.canInput())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            if (SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.IsConnected)
            {
                // The callback runs for every result code, so the Title refresh and the result
                // popup happen on failures too.
                RalvarenWebRequest.ConfirmCoupon(inputField.text, delegate (bool success, int code, TBRewardItem item)
                {
                    GameObject title = TBGameController.instance.FindWindow(TBWindowType.Title);

                    if (title != null)
                    {
                        TBTitle titleScript = title.GetComponent<TBTitle>();

                        if (titleScript != null)
                        {
                            titleScript.ApplyUI();
                        }
                    }

                    // The message key carries the server code, so code 3 reads Coupon_Input_3; for
                    // a granted reward the text is then formatted with the reward kind as {0} and
                    // its amount or name as {1}.
                    string strResult = I2.Loc.ScriptLocalization.Get(string.Format("Coupon_Input_{0}", code));

                    if (code == 0 && item != null)
                    {
                        switch (item.reward_type)
                        {
                            case 0: //골드라고?

                                // Gold is added to the stored total directly; a reward type other
                                // than 0, 1 or 2 grants nothing and leaves the text unformatted.
                                TBVariable.hasGold += item.reward_value;

                                strResult = string.Format(strResult, I2.Loc.ScriptLocalization.Get("Gold"), item.reward_value);
                                break;
                            case 1: //고양이라고?

                                // Cat and product rewards are granted only when the id exists in
                                // their table; otherwise the message stays unformatted.
                                if (CatTable.catDatas.ContainsKey(item.reward_value))
                                {
                                    CatData cat = CatTable.catDatas[item.reward_value];

                                    cat.Buy();
                                    strResult = string.Format(strResult, I2.Loc.ScriptLocalization.Get("Cat"), cat.name);
                                }

                                break;
                            case 2: //상품이라고?

                                ProductData product = ProductTable.GetProductData(item.reward_value);

                                if (product != null)
                                {
                                    strResult = string.Format(strResult, I2.Loc.ScriptLocalization.Get("Product"), ProductTable.GetProductData(item.reward_value).name);
                                    product.Buy();
                                }

                                break;
                        }
                    }
                    
                    // The field is cleared only on success, so a rejected code stays in place for
                    // editing.
                    if(code == 0)
                    {
                        inputField.text = string.Empty;
                    }

                    TBYesNoPopup popup = TBGameController.instance.SpawnUIScreen(TBWindowType.OkPopup).GetComponent<TBYesNoPopup>();
                    popup.SetData(strResult, string.Empty, string.Empty);
                });
            }
            else
            {
                TBYesNoPopup popup = TBGameController.instance.SpawnUIScreen(TBWindowType.YesNoPopup).GetComponent<TBYesNoPopup>();

                popup.SetData(I2.Loc.ScriptLocalization.Get("LoginWarningPopup"), string.Empty, string.Empty);
                popup.SetCallback(() => { SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.Connect(); });
            }
        }
    }

    public void OnClickClose()
    {
        if (TBInputManager.instance.canInput())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            TBGameController.instance.OnBackButtonPressed();
        }
    }
}
