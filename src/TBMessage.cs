/*
 * Represents a mailbox message that carries one reward, and applies that reward once the server
 * confirms the mail. confirm sends the mail id to the server and grants the reward only on
 * success: cats and products through their Buy methods, gold and ad removal through TBVariable.
 */
using UnityEngine;

public class TBMessage : Nullable
{
    public string mailId { get; private set; }
    public string message { get; private set; }
    public string sender { get; private set; }
    public bool confirmation{ get; private set; }
    public TBRewardItem rewardItem { get; private set; }

    public TBMessage(JSONObject data = null)
    {
        SetData(data);
    }

    public void SetData(JSONObject data)
    {
        if (data == null)
        {
            return;
        }

        mailId = data.GetString("mailId");

        message = data.GetString("message");

        sender = data.GetString("sender");

        confirmation = data.GetBoolean("confirmation");

        // The nested item object supplies the reward; when it is absent, the reward item's fields
        // are left unset.
        rewardItem = new TBRewardItem(data.GetJSONObject("item"));
    }

    public void confirm(System.Action<bool> callback = null)
    {
        RalvarenWebRequest.ConfirmMail(mailId, (success) =>
        {
            if (success)
            {
                switch ((TBItemType)rewardItem.reward_type)
                {
                    case TBItemType.Cat:
                        {
                            if (CatTable.catDatas.ContainsKey(rewardItem.reward_value))
                            {
                                CatData temp = CatTable.catDatas[rewardItem.reward_value];
                                temp.Buy();
                            }
                        }
                        break;
                    case TBItemType.Gold:
                        {
                            TBVariable.hasGold = TBVariable.hasGold + rewardItem.reward_value;
                        }
                        break;
                    case TBItemType.RemoveAD:
                        {
                            TBVariable.IsRemoveAD = true;
                        }
                        break;
                    // A product reward grants every reward of the product found by numeric id; an
                    // unknown id grants nothing.
                    case TBItemType.Product:
                        {
                            ProductData temp = ProductTable.GetProductData(rewardItem.reward_value);
                            if(temp != null)
                            {
                                temp.Buy();
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            // The callback also runs on failure and receives the server's success flag.
            if(callback != null)
            {
                callback(success);
            }
        });
    }
}
