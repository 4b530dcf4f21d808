/*
 * Store window with Gold, Cat and Special tabs over a pooled list of ProductObject rows. ApplyUI
 * is the central refresh: it updates gold on the gameplay screen and title, recolours the tabs and
 * rebuilds the list. It runs on Start, on tab clicks, on language change, after restores, and when
 * a row reports a purchase. Gameplay is paused while the popup is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class StorePopup : MonoBehaviour
{
    public Transform productParent;

    public GridLayoutGroup scrollviewLayout;

    public Text[] tapTexts;

    bool m_attatched = false;

    public TBProductType currentType = TBProductType.Gold;

    /// <summary>
    /// Row pool gathered in Awake from productParent's children; ShowList reuses these rows rather
    /// than creating new ones.
    /// </summary>
    public List<ProductObject> products = new List<ProductObject>();


    private void Awake()
    {
        products = new List<ProductObject>(productParent.GetComponentsInChildren<ProductObject>());
    }

    private void Start()
    {
        ApplyUI();
    }

    private void OnEnable()
    {
        // This pause pairs with the resume in OnDisable.
        if (TBGamePlay.instance != null)
        {
            TBGamePlay.instance.TogglePauseGame(true);
        }

        SetEventListener(true);
    }

    private void OnDisable()
    {
        if (TBGamePlay.instance != null)
        {
            TBGamePlay.instance.TogglePauseGame(false);
        }

        SetEventListener(false);
    }

    public void SetEventListener(bool attatch)
    {
        if (m_attatched != attatch)
        {
            if (attatch)
            {
                LocalizationManager.OnLocalizeEvent += LocalizationManager_OnLocalizeEvent;
            }
            else
            {
                LocalizationManager.OnLocalizeEvent -= LocalizationManager_OnLocalizeEvent;
            }

            m_attatched = attatch;
        }
    }

    private void LocalizationManager_OnLocalizeEvent()
    {
        ApplyUI();
    }

    public void ShowList()
    {
        // This local list holds the product data; this.products is the row pool.
        List<ProductData> products = ProductTable.GetProductList(currentType);

        int usedIndex = 0;
        float itemSize = scrollviewLayout.cellSize.y + scrollviewLayout.spacing.y;

        for (int j = 0; j < products.Count; ++j)
        {
            // Only unpurchased products get a row, packed from index 0 in table order.
            if (products[j].IsProductPurchased() == false)
            {
                this.products[usedIndex].Show(products[j]);

                usedIndex++;
            }
        }

        Vector2 size = scrollviewLayout.GetComponent<RectTransform>().sizeDelta;
        // Sets the content height to rows times (cell height plus spacing). For example, 3 rows
        // with cell 200 and spacing 10 give 630.
        scrollviewLayout.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, itemSize * usedIndex);

        // Rows past the last used one are hidden.
        for (; usedIndex < this.products.Count; ++usedIndex)
        {
            this.products[usedIndex].Hide();
        }
    }

    public void OnClickGoldTap()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

        currentType = TBProductType.Gold;

        ApplyUI();
    }

    public void OnClickCatTap()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

        currentType = TBProductType.Cat;

        ApplyUI();
    }

    public void OnClickSpecialTap()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

        currentType = TBProductType.Special;

        ApplyUI();
    }

    public void OnClickCloseButton()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

        TBGameController.instance.OnCloseButtonPressed();
    }

    public void ApplyUI()
    {
        if (TBGamePlay.instance != null)
        {
            TBGamePlay.instance.UpdateGold();
        }

        GameObject title = TBGameController.instance.FindWindow(TBWindowType.Title);

        if (title != null)
        {
            TBTitle titleScript = title.GetComponent<TBTitle>();

            if (titleScript != null)
            {
                titleScript.ApplyUI();
            }
        }

        for (int i = 0; i < tapTexts.Length; ++i)
        {
            // Tab texts are matched to TBProductType by index, so their order must follow the enum
            // values.
            if (i == (int)currentType)
            {
                tapTexts[i].color = new Color(0, 1, 0.25882352f, 1);
            }
            else
            {
                tapTexts[i].color = new Color(0.5921569f, 0.63529413f, 0.7019608f, 1);
            }
        }

        ShowList();

    }

    public void OnClickRestoreButton()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

        // The delegate rebuilds the UI once BillingManager calls back.
        BillingManager.RestorePurchase(delegate {

            ApplyUI();
        });
    }

    public void ShowAD()
    {
        int rand = Util.Rand(1, 10);

        // Shows an interstitial only when the roll from Util.Rand(1, 10) is at most 2.
        if (rand <= 2)
        {
            ADManager.Instance.ShowInterstitialAd();
        }
    }
}
