/*
 * Drives the cat shop screen: a row of CatProduct slots plus a detail area for the selected cat.
 * Show fills the slots from CatTable and selects the equipped cat. Refresh redraws the slots and
 * details from CatTable.selectCat, and it runs on CatTable select or equip events and on language
 * changes. Buying spends gold or goes through in-app billing, depending on whether the cat has a
 * product key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class ShopPanel : MonoBehaviour
{
    public GameObject content;

    public Text nameText;
    public Text descText;
    public Text skillText;
    public Text lockText;

    public GameObject lockObj;
    public GameObject goldPrice;
    public GameObject inappPrice;

    public Text priceText;
    public Text inappPriceText;

    public Button buyButton;
    public Button equipButton;

    public NumberLabel goldLabel;

    public Button plusButton;

    /// <summary>
    /// Slots are collected once in Awake from content's children, in hierarchy order.
    /// </summary>
    List<CatProduct> mProducts = new List<CatProduct>();

    /// <summary>
    /// Tracks the subscription so handlers are never added twice. OnEnable and Start both ask to
    /// attach on the first activation, and the second call does nothing.
    /// </summary>
    bool m_attatched = false;

    [Range(10, 100)]
    public int currencyCodeSize = 22;

    [Range(10, 100)]
    public int priceSize = 30;

    private void Start()
    {
        SetEventListener(true);
    }

    private void OnEnable()
    {
        SetEventListener(true);
    }

    private void OnDisable()
    {
        SetEventListener(false);
    }

    public void SetEventListener(bool attatch)
    {
        if (m_attatched != attatch)
        {
            if (attatch)
            {
                LocalizationManager.OnLocalizeEvent += LocalizationManager_OnLocalizeEvent;

                CatTable.OnEquipCat += CatTable_OnEquipCat;

                CatTable.OnSelectCat += CatTable_OnSelectCat;
            }
            else
            {
                CatTable.OnEquipCat -= CatTable_OnEquipCat;

                CatTable.OnSelectCat -= CatTable_OnSelectCat;

                LocalizationManager.OnLocalizeEvent -= LocalizationManager_OnLocalizeEvent;
            }

            m_attatched = attatch;
        }
    }

    private void LocalizationManager_OnLocalizeEvent()
    {
        Refresh();
    }

    private void CatTable_OnSelectCat()
    {
        Refresh();
    }

    private void CatTable_OnEquipCat()
    {
        Refresh();
    }

    public void Awake()
    {
        if (content != null)
        {
            mProducts = new List<CatProduct>(content.GetComponentsInChildren<CatProduct>());
        }
    }

    public void Show()
    {
        // Cats go to slots in the order of the catDatas dictionary's values; slots beyond the cat
        // count get null.
        List<CatData> cats = new List<CatData>(CatTable.catDatas.Values);

        for (int i = 0; i < mProducts.Count; ++i)
        {
            if (i < cats.Count)
            {
                mProducts[i].SetData(cats[i]);
            }
            else
            {
                mProducts[i].SetData(null);
            }
        }

        // Starts with the equipped cat as the selection.
        CatTable.SelectCat(CatTable.equipCat);
    }

    public void Hide()
    {

    }

    public void Refresh()
    {
        // Nothing is drawn until a cat has been selected.
        if (CatTable.selectCat == null)
        {
            return;
        }

        for (int i = 0; i < mProducts.Count; ++i)
        {
            mProducts[i].ApplyData();
        }

        bool isEnoughGold = TBVariable.hasGold >= CatTable.selectCat.price_gold;

        nameText.text = CatTable.selectCat.name;
        descText.text = CatTable.selectCat.desc;
        skillText.text = CatTable.selectCat.skillDesc;
        lockText.text = CatTable.selectCat.lockDesc;

        lockObj.SetActive(CatTable.selectCat.isLock);

        // Buy stays disabled for a locked cat or when gold is short, for example 90 gold against a
        // price_gold of 100.
        buyButton.interactable = (CatTable.selectCat.isLock == false) && isEnoughGold;

        // An empty product_key means a gold-priced cat; otherwise the in-app price block is shown.
        goldPrice.SetActive(string.IsNullOrEmpty(CatTable.selectCat.product_key));
        inappPrice.SetActive(string.IsNullOrEmpty(CatTable.selectCat.product_key) == false);

        priceText.text = isEnoughGold ? CatTable.selectCat.price_gold.ToString() : CatTable.selectCat.price_gold.ToString();

        BillingManager.ProductDetailInfo info = BillingManager.GetProductDetailInfo(CatTable.selectCat.product_key);
        // Same "KRW" to "W" substitution as the store rows.
        inappPriceText.text = string.Format("{0} {1}", info.priceCurrencyCode == "KRW" ? "W" : info.priceCurrencyCode, info.price);

        // Owned cats show Equip instead of Buy.
        buyButton.gameObject.SetActive(CatTable.selectCat.isOwne == false);

        equipButton.gameObject.SetActive(CatTable.selectCat.isOwne == true);

        goldLabel.SetValue(TBVariable.hasGold, 0.7f);
    }

    public void OnPluseButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f))
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            // Closes open popups first, then opens the store.
            TBGameController.instance.CloseAllPopup();
            TBGameController.instance.SpawnUIScreen(TBWindowType.StorePopup, true);
        }
    }

    public void OnClickEquipButton()
    {
        if (CatTable.selectCat.isOwne)
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.select_pat.ToString());

            CatTable.EquipCat(CatTable.selectCat);
        }
    }

    public void OnClickBuyButton()
    {
        // Owned or locked cats ignore the press.
        if (CatTable.selectCat.isOwne == false && CatTable.selectCat.isLock == false)
        {
            if (string.IsNullOrEmpty(CatTable.selectCat.product_key))
            {
                // Gold purchase: with too little gold nothing happens and no popup appears.
                // Otherwise the cat is marked bought and its price deducted. Refresh runs after
                // the deduction, so the gold label animates to the new total.
                if (TBVariable.hasGold >= CatTable.selectCat.price_gold)
                {
                    SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_buy.ToString());

                    CatTable.selectCat.Buy();

                    TBVariable.hasGold -= CatTable.selectCat.price_gold;

                    Refresh();

                    TBYesNoPopup popup = TBGameController.instance.SpawnUIScreen(TBWindowType.OkPopup, true).GetComponent<TBYesNoPopup>();

                    popup.SetData(ScriptLocalization.Get("Buy_Success"));
                }
            }
            else
            {
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_buy.ToString());

                // In-app purchase: the callback marks the cat bought and syncs to the server only
                // on success, and it shows a success or fail popup either way.
                BillingManager.BuyItem(CatTable.selectCat.product_key, (success, message) => {

                    if (success)
                    {
                        CatTable.selectCat.Buy();

                        Refresh();

                        TBGameController.instance.ExportDataToServer(true, false);
                    }

                    TBYesNoPopup popup = TBGameController.instance.SpawnUIScreen(TBWindowType.OkPopup, true).GetComponent<TBYesNoPopup>();

                    popup.SetData(success ? ScriptLocalization.Get("Buy_Success") : ScriptLocalization.Get("Buy_Fail"));
                }

                );
            }
        }
    }
}
