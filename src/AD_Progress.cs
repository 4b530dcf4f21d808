/*
 * Loads the encrypted ad-reward table from resources into a static list of ADProduct rows and
 * picks the row for the next ad from a shared show counter. LoadTable decrypts the base64 text,
 * wraps the TSV rows as JSON and builds one ADProduct per row. GetCurrentProduct then steps
 * through that list using TBVariable.adShowCount.
 */
using System.Collections.Generic;
using UnityEngine;
using SGuard;

// AD 배너 데이타 
public class ADProduct : Nullable
{
    private CSecureVar<int> se_id = new CSecureVar<int>();
    private CSecureVar<int> se_delay_time = new CSecureVar<int>();

    public ADProduct(JSONObject data = null)
    {
        SetData(data);
    }
    
    public int id
    {
        get
        {
            return se_id.Get();
        }

        set
        {
            se_id.Set(value);
        }
    }

    public TBRewardItem rewardItem { get; private set; }

    public int delay_time
    {
        get
        {
            return se_delay_time.Get();
        }

        set
        {
            se_delay_time.Set(value);
        }
    }

    /// <summary>
    /// Seconds left before the ad may show again: the last show time plus delay_time, minus now. It
    /// goes negative once the delay has passed; for example, shown at 12:00:00 with delay_time 300,
    /// it returns 100 at 12:03:20.
    /// </summary>
    public float GetReaminTime()
    {
        return (float)(TBVariable.adShowTime.AddSeconds(delay_time) - Timef.time).TotalSeconds;
    }

    public void SetData(JSONObject data)
    {
        if (data == null)
            return;

        id = data.GetInt("id");
        rewardItem = new TBRewardItem(data);
        delay_time = data.GetInt("delay_time");
    }
}

public class ADProductTable 
{
    private static List<ADProduct> s_products = new List<ADProduct>();
    public static List<ADProduct> products
    {
        get{
            return s_products;
        }
    }

    public static bool isLoadTable = false;
    
    public static void LoadTable()
    {
        // The table loads at most once per run, because isLoadTable is set only after every row
        // has been added.
        if (isLoadTable == true)
            return;

        TextAsset assets = Resources.Load<TextAsset>("Table/product_ad");
        byte[] data = null;

        Aes.Decrypt(System.Convert.FromBase64String(assets.text), Aes.Type.Simple, out data);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("{");

        // The TSV rows become a JSON array under the key "product_ad", which GetJSONList reads
        // back below.
        sb.Append($"\"product_ad\" : {JSONObject.TsvToJson(System.Text.Encoding.UTF8.GetString(data))}");
        
        sb.Append("}");
        JSONObject data_jsonObject = new JSONObject(sb.ToString());
        List<JSONObject> list = data_jsonObject.GetJSONList("product_ad");

        s_products.Clear();
        for (int i = 0; i < list.Count; ++i)
        {
            ADProduct product = new ADProduct(list[i]);
            s_products.Add(product);
            
        }
        isLoadTable = true;
    }

    public static ADProduct GetCurrentProduct()
    {
        // Products are offered for two full rounds. With 3 products, counts 0 to 5 give indexes
        // 0,1,2,0,1,2 and a count of 6 or more gives null; an empty list gives null for any
        // non-negative count.
        if (TBVariable.adShowCount >= products.Count * 2)
            return null;
        return products[TBVariable.adShowCount % products.Count];
    }
}
