/*
 * Shows the store price for one product ID and starts its purchase. The outcome goes to whatever
 * listeners are bound to buyAction in the inspector. The price is applied in both Start and
 * OnEnable, so it is redrawn each time the button becomes active.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ProductButton : MonoBehaviour
{

    [HideInInspector]
    public string productID;

    public Text txt_price;

    [Serializable]
    public class BuyCallBack : UnityEvent<string, bool, string>
    {
    }

    public BuyCallBack buyAction;

    [Range(10, 100)]
    public int currencyCodeSize = 22;

    [Range(10, 100)]
    public int priceSize = 30;

    private void Start()
    {
        _ApplyPriceText();
    }

    private void OnEnable()
    {
        _ApplyPriceText();
    }

    private void _ApplyPriceText()
    {
        if (txt_price != null)
        {
            BillingManager.ProductDetailInfo info = BillingManager.GetProductDetailInfo(productID);

            // Builds rich text with two size tags. For example, sizes 22 and 30 with code "USD"
            // and price "0.99" give "<size=22>USD</size><size=30>0.99</size>".
            txt_price.text = string.Format("<size={0}>{1}</size><size={2}>{3}</size>", currencyCodeSize, info.priceCurrencyCode, priceSize, info.price);
        }
    }

    public void OnClickButton()
    {
        BillingManager.BuyItem(productID, (success, message) => {

            BillingManager.ProductDetailInfo info = BillingManager.GetProductDetailInfo(productID);

            if (buyAction != null)
            {
                // Relays the product ID together with the billing result, so one listener can
                // serve several buttons.
                buyAction.Invoke(productID, success, message);
            }
        });
    }
}
