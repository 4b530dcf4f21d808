/*
 * Loads the purchasable in-game items and keeps each item's purchase count in PlayerPrefs.
 * TBItemTable.LoadTable decrypts the items resource once and keys every TBItem by its itemType.
 * Each item's buyCount is restored from PlayerPrefs when the item is created and written back on
 * every assignment, so ResetBuyCount clears both memory and storage.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TBItem : Nullable
{
    public enum ItemType
    {
        /// <summary>
        /// None is -1, so Eraser_Col is 0 and the remaining values follow in order.
        /// </summary>
        None = -1,
        Eraser_Col,
        Eraser_Row,
        Clock,
        Paint,
        Remove,
        Hammer
    }

    public string[] m_name;

    private SGuard.CSecureVar<int> se_id = new SGuard.CSecureVar<int>();

    public int id { get { return se_id.Get(); } set { se_id.Set(value); } }

    public ItemType itemType;

    private SGuard.CSecureVar<int> se_price = new SGuard.CSecureVar<int>();

    public int price { get { return se_price.Get(); } set { se_price.Set(value); } }

    private SGuard.CSecureVar<int> se_increasePrice = new SGuard.CSecureVar<int>();

    public int increasePrice { get { return se_increasePrice.Get(); } set { se_increasePrice.Set(value); } }

    private SGuard.CSecureVar<int> se_buyCount = new SGuard.CSecureVar<int>();

    public int buyCount
    {
        get
        {
            return se_buyCount.Get();
        }
        set
        {
            se_buyCount.Set(value);
            // Every assignment persists under buyCount_ followed by the type name, e.g.
            // buyCount_Hammer.
            PlayerPrefs.SetInt(string.Format("buyCount_{0}", itemType.ToString()), value);
        }
    }

    public TBItem() { }

    public TBItem(JSONObject data) { SetData(data); }

    public void SetData(JSONObject data)
    {
        if(data == null)
        {
            return;
        }

        id = data.GetInt("id");

        itemType = Util.Parse<ItemType>(data.GetString("itemType"));

        price = data.GetInt("price");

        increasePrice = data.GetInt("increasePrice");

        // Runs after itemType is parsed, because the storage key is built from it; a missing key
        // reads as 0.
        buyCount = PlayerPrefs.GetInt(string.Format("buyCount_{0}", itemType.ToString()));
    }
}

public class TBItemTable
{
    public static bool isLoadTable = false;

    static Dictionary<TBItem.ItemType, TBItem> s_itemDatas = new Dictionary<TBItem.ItemType, TBItem>();

    public static Dictionary<TBItem.ItemType, TBItem> itemDatas { get { return s_itemDatas; } }

    public static void LoadTable()
    {
        if (!isLoadTable)
        {
            TextAsset textAsset = Resources.Load<TextAsset>("Table/items");
            //Aes 복호화
            byte[] bytes;
            Aes.Decrypt(System.Convert.FromBase64String(textAsset.text), Aes.Type.Simple, out bytes);

            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("{");
            strBuilder.Append(string.Format("\"itemTable\" : {0}", JSONObject.TsvToJson(Encoding.UTF8.GetString(bytes))));
            strBuilder.Append("}");
            JSONObject root = new JSONObject(strBuilder.ToString());
            List<JSONObject> list = root.GetJSONList("itemTable");
            s_itemDatas.Clear();

            for (int i = 0; i < list.Count; i++)
            {
                TBItem itemData = new TBItem(list[i]);
                // Items are keyed by type rather than by id, so two rows with the same type make
                // Add throw.
                s_itemDatas.Add(itemData.itemType, itemData);
            }

            isLoadTable = true;
        }
    }

    public static void ResetBuyCount()
    {
        foreach (TBItem item in itemDatas.Values)
        {
            if (item != null)
            {
                item.buyCount = 0;
            }
        }
    }
}
