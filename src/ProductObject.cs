/*
 * Renders one store product row and handles buying it. Show stores the ProductData and calls
 * Refresh. Refresh fills the labels, picks frame and icon sprites by key from two
 * inspector-editable dictionaries, and formats the store price. A successful purchase marks the
 * data bought, asks the owning StorePopup to rebuild its list, and pushes data to the server
 * before a result popup appears. The dictionary classes keep their entries in a serialized list so
 * Unity can save them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Concrete string-to-Sprite dictionary. Its entries live in m_keyValuePairs, which Unity
/// serializes, and KeyValuePairs hands that list to the base class.
/// </summary>
[System.Serializable]
public class MySerializedDictionary : SerializedDictionary<MySerializedKeyValuePair, string, Sprite>
{
    [SerializeField]
    List<MySerializedKeyValuePair> m_keyValuePairs = new List<MySerializedKeyValuePair>();

    protected override List<MySerializedKeyValuePair> KeyValuePairs
    {
        get { return m_keyValuePairs; }
    }

    /// <summary>
    /// A duplicate key throws ArgumentException instead of adding a second entry to the list.
    /// </summary>
    public override void Add(string key, Sprite value)
    {
        if (ContainsKey(key))
            throw new System.ArgumentException("The dictionary already contains an entry with the specified key");

        KeyValuePairs.Add(new MySerializedKeyValuePair(key, value));
    }
}

[System.Serializable]
public class MySerializedKeyValuePair : SerializedKeyValuePair<string, Sprite>
{
    [SerializeField] string m_key;
    [SerializeField] Sprite m_value;

    public MySerializedKeyValuePair(string key, Sprite value) : base(key, value) { }

    public override string Key
    {
        get { return m_key; }
        set { m_key = value; }
    }
    public override Sprite Value
    {
        get { return m_value; }
        set { m_value = value; }
    }
}


public class ProductObject : MonoBehaviour
{
    ProductData data;

    public StorePopup storePopup;

    public Text nameLabel;
    public Text descLabel;
    public Text priceLabel;

    public Image frame;
    public Image icon;

    [SerializeField]
    public MySerializedDictionary frameDic = new MySerializedDictionary();
    [SerializeField]
    public MySerializedDictionary IconDic = new MySerializedDictionary();

    [Range(10, 100)]
    public int currencyCodeSize = 22;

    [Range(10, 100)]
    public int priceSize = 30;


    public void Show(ProductData data)
    {
        gameObject.SetActive(true);

        this.data = data;

        Refresh();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Refresh()
    {
        if (data != null)
        {
            nameLabel.text = data.name;
            descLabel.text = data.desc;

            // Indexing by data.frame and data.icon requires both keys to be present in frameDic
            // and IconDic.
            frame.sprite = frameDic[data.frame];
            icon.sprite = IconDic[data.icon];

            BillingManager.ProductDetailInfo info = BillingManager.GetProductDetailInfo(data.key);
            // A "KRW" currency code is shown as "W". Any other code is printed as it is, followed
            // by a space and the price.
            priceLabel.text = string.Format("{0} {1}", info.priceCurrencyCode == "KRW" ? "W" : info.priceCurrencyCode, info.price);

        }
    }

    public void OnClickBuy()
    {
        // Already-purchased products take the else branch: a fail sound and a Buy_Fail popup, with
        // no billing call.
        if (data.IsProductPurchased() == false)
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_buy.ToString());

            BillingManager.BuyItem(data.key, (success, message) => {

                if (success)
                {
                    data.Buy();

                    Refresh();

                    // Lets the store rebuild its list, which hides products that now report as
                    // purchased.
                    storePopup.ApplyUI();

                    TBGameController.instance.ExportDataToServer(true, false);
                }

                // Runs on both outcomes, after any success work.
                TBYesNoPopup popup = TBGameController.instance.SpawnUIScreen(TBWindowType.OkPopup, true).GetComponent<TBYesNoPopup>();

                popup.SetData(success ? ScriptLocalization.Get("Buy_Success") : ScriptLocalization.Get("Buy_Fail"));
            }
            );
        }
        else
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_fail.ToString());

            TBYesNoPopup popup = TBGameController.instance.SpawnUIScreen(TBWindowType.OkPopup, true).GetComponent<TBYesNoPopup>();

            popup.SetData(ScriptLocalization.Get("Buy_Fail"));
        }
    }
}
