/*
 * Describes shop products and the lookup table for them. ProductTable.LoadTable decrypts the
 * product resource once and keys each ProductData by its key column. GetProductList filters by
 * product type, and the two GetProductData overloads search by store id or by numeric id. Each
 * ProductData turns its paired reward columns into TBRewardItem entries. Buy grants those rewards
 * as cats, gold or the ad-removal flag, and IsProductPurchased checks the same grants and, for
 * non-consumables, the store client's purchase record.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ProductData : Nullable
{
    /// <summary>
    /// Numeric fields are held in CSecureVar wrappers and are reached only through these
    /// properties.
    /// </summary>
    public int id { get { return se_id.Get(); } set { se_id.Set(value); } }
    public string key { get; private set; }
    /// <summary>
    /// Name and description are not stored; each read looks up a localization term built from the
    /// id, e.g. id 3 reads product_name_3.
    /// </summary>
    public string name { get { return I2.Loc.ScriptLocalization.Get(string.Format("product_name_{0}", id)); } }
    public string desc { get { return I2.Loc.ScriptLocalization.Get(string.Format("product_desc_{0}", id)); } }
    public string frame { get; private set; }
    public string icon { get; private set; }
    public int productType { get { return se_productType.Get(); } set { se_productType.Set(value); } }
    public int priceValue { get { return se_priceValue.Get(); } set { se_priceValue.Set(value); } }
    public string inappId_google { get; private set; }
    public string inappId_apple { get; private set; }
    /// <summary>
    /// True only when the consumble column equals 1; any other value counts as non-consumable.
    /// </summary>
    public bool consumble { get; private set; }
    public List<TBRewardItem> rewardItems { get; private set; }
    public ProductData(JSONObject data = null)
    {
        SetData(data);
    }

    private SGuard.CSecureVar<int> se_id = new SGuard.CSecureVar<int>();
    private SGuard.CSecureVar<int> se_productType = new SGuard.CSecureVar<int>();
    private SGuard.CSecureVar<int> se_priceValue = new SGuard.CSecureVar<int>();

    #region 보상 여부 체크
    /// <summary>
    /// 현재 상품으로 보상을 받았는지 체크
    /// </summary>
    public bool IsProductPurchased()
    {
        bool isProductPurchased = false;

        // The scan ends at the first cat reward, whose owned state decides the answer regardless
        // of any later rewards.
        for (int i = 0; i < rewardItems.Count; i++)
        {
            switch ((TBItemType)rewardItems[i].reward_type)
            {
                case TBItemType.Cat:
                    {
                        CatData tempData = null;
                        if (CatTable.catDatas.ContainsKey(rewardItems[i].reward_value))
                        {
                            tempData = CatTable.catDatas[rewardItems[i].reward_value];
                        }

                        return tempData != null && tempData.isOwne;
                    }
                case TBItemType.Gold:
                    break;
                // Ad removal counts as purchased only once the flag is set; otherwise the loop
                // continues.
                case TBItemType.RemoveAD:
                    {
                        if (TBVariable.IsRemoveAD)
                        {
                            return true;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        // Only non-consumables are checked with the store client, by key, and only when the client
        // exists and is connected; otherwise the result stays false.
        if (UM_InAppPurchaseManager.Client != null && UM_InAppPurchaseManager.Client.IsConnected && !consumble)
        {
            isProductPurchased = UM_InAppPurchaseManager.Client.IsProductPurchased(key);
        }

        return isProductPurchased;
    }
    #endregion

    public void SetData(JSONObject data)
    {
        if (data == null)
        {
            return;
        }

        //아이템 보상 리스트 담기
        rewardItems = new List<TBRewardItem>();
        string reward_types = data.GetString("reward_type");
        string[] str_reward_types = reward_types.Split('/');

        string reward_values = data.GetString("reward_value");
        string[] str_reward_values = reward_values.Split('/');
        // The two columns are paired by position and extra entries in the longer one are dropped,
        // e.g. types "1/2" with values "5/100" give two rewards. Every piece must parse as an
        // integer, because int.Parse throws otherwise.
        for (int i = 0; i < str_reward_types.Length && i < str_reward_values.Length; i++)
        {
            rewardItems.Add(new TBRewardItem(int.Parse(str_reward_types[i]), int.Parse(str_reward_values[i])));
        }

        id = data.GetInt("id");

        key = data.GetString("key");

        frame = data.GetString("frame");

        icon = data.GetString("icon");

        productType = data.GetInt("product_type");

        priceValue = data.GetInt("price_value");

        inappId_google = data.GetString("inapp_id_google");

        inappId_apple = data.GetString("inapp_id_apple");

        consumble = data.GetInt("consumble") == 1;
    }

    // 보상 적용
    public void Buy()
    {
        // Rewards are granted in list order. A cat id that is not in CatTable is skipped, and gold
        // is added to the current balance.
        for (int i = 0; i < rewardItems.Count; i++)
        {
            switch ((TBItemType)rewardItems[i].reward_type)
            {
                case TBItemType.Cat:
                    {
                        CatData tempData = null;
                        if (CatTable.catDatas.ContainsKey(rewardItems[i].reward_value))
                        {
                            tempData = CatTable.catDatas[rewardItems[i].reward_value];
                        }

                        if (tempData != null)
                        {
                            tempData.Buy();
                        }
                    }
                    break;
                case TBItemType.Gold:
                    {
                        TBVariable.hasGold = TBVariable.hasGold + rewardItems[i].reward_value;
                    }
                    break;
                case TBItemType.RemoveAD:
                    {
                        TBVariable.IsRemoveAD = true;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}


public class ProductTable
{
    public static bool isLoadTable = false;

    static Dictionary<string, ProductData> s_products = new Dictionary<string, ProductData>();
    public static Dictionary<string, ProductData> products { get { return s_products; } }

    public static void LoadTable()
    {
        if (!isLoadTable)
        {
            TextAsset textAsset = Resources.Load<TextAsset>("Table/product");

            //Aes 복호화
            byte[] bytes;
            Aes.Decrypt(System.Convert.FromBase64String(textAsset.text), Aes.Type.Simple, out bytes);

            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("{");
            strBuilder.Append(string.Format("\"product\" : {0}", JSONObject.TsvToJson(Encoding.UTF8.GetString(bytes))));
            strBuilder.Append("}");
            JSONObject root = new JSONObject(strBuilder.ToString());
            List<JSONObject> list = root.GetJSONList("product");
            s_products.Clear();

            for (int i = 0; i < list.Count; i++)
            {
                ProductData itemData = new ProductData(list[i]);
                // Products are keyed by their key string, so a repeated key makes Add throw and
                // leaves isLoadTable false.
                s_products.Add(itemData.key, itemData);
            }

            isLoadTable = true;
        }
    }

    public static List<ProductData> GetProductList(TBProductType productType)
    {
        List<ProductData> res = new List<ProductData>();
        foreach (ProductData data in products.Values)
        {
            if (data.productType == (int)productType)
            {
                res.Add(data);
            }
        }

        return res;
    }

    /// <summary>
    /// 현재 인앱 상품 리스트에서 인앱 아이디에 해당하는 상품을 찾아 리턴
    /// </summary>
    public static ProductData GetProductData(string inappId)
    {
        ProductData productData = null;

        // Android matches the Google id and every other platform matches the Apple id. The loop
        // does not stop early, so when several products share an id the last one enumerated is
        // returned; null means no match.
        if (Application.platform == RuntimePlatform.Android)
        {
            foreach (ProductData data in products.Values)
            {
                if (data.inappId_google == inappId)
                {
                    productData = data;
                }
            }
        }
        else
        {
            foreach (ProductData data in products.Values)
            {
                if (data.inappId_apple == inappId)
                {
                    productData = data;
                }
            }
        }

        return productData;
    }

    public static ProductData GetProductData(int id)
    {
        ProductData productData = null;

        // A linear scan over all products that returns null when nothing matches; if several share
        // the id, the last one enumerated wins.
        foreach (ProductData data in products.Values)
        {
            if (data.id == id)
            {
                productData = data;
            }
        }

        return productData;
    }
}
