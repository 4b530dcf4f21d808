/*
 * Registers every ProductTable entry as an in-app product with the UM purchase manager, connects
 * the billing client, runs purchases and iOS restores, and sends each purchase's receipt to a
 * remote checker. Before a receipt is sent, its id, token and receipt are stored as a purchaseinfo
 * element in PurchaseDoc. PurchaseDoc is an XML document kept in PlayerPrefs under "PurchaseInfo".
 * The element is removed only when the checker answers with HTTP Ok, so PurchaseCheck can resend
 * anything left after a failed or interrupted check. init loads PurchaseDoc, and LoadStore calls
 * init before connecting; the static callback fields each hold one waiting caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using UnityEngine;

public class BillingManager : Singleton<BillingManager>
{
    /// <summary>
    /// Holds a product's store details; GetProductDetailInfo fills only priceCurrencyCode, price
    /// and localizedPrice, so the other fields stay null.
    /// </summary>
    public struct ProductDetailInfo
    {
        public string SKU;
        public string price;
        public string title;
        public string description;
        public string priceAmountMicros;
        public string priceCurrencyCode;
        public string id;
        public string localizedPrice;
        public string currencySymbol;
    }

    /// <summary>
    /// Holds receipts not yet confirmed by the checker, as purchaseinfo elements with id, token and
    /// receipt attributes under a resources root; it is null until LoadPurchaseInfos runs.
    /// </summary>
    public  XDocument PurchaseDoc;

    /// <summary>
    /// Holds the caller waiting on LoadStore's connection; it is cleared once the connection result
    /// or timeOut reports to it, so that caller is told at most once.
    /// </summary>
    static System.Action<bool> CallBack = null;

    // The receipt checker's address: the RECEIPT_CHECKER_URL setting, else the checker's own.
    public static string ReceiptCheckerURL = Environment.GetEnvironmentVariable("RECEIPT_CHECKER_URL") ?? "http://203.0.113.23:8080/checkreceipt/checkReceipt";

    #region Currency
    /// <summary>
    /// Runs once per process, guarded by the static IsInited. It loads the saved purchase records,
    /// builds one product per ProductTable entry (consumble maps to Consumable, anything else to
    /// NonConsumable), then pushes the list to the platform settings.
    /// </summary>
    public void init()
    {
        if (IsInited == false)
        {
            LoadPurchaseInfos();

            // Clearing first means the settings list ends up holding exactly the table's products.
            UltimateMobileSettings.Instance.InAppProducts.Clear();
            foreach (var info in ProductTable.products.Values)
            {
                UM_InAppProduct product = new UM_InAppProduct();
                product.id = info.key;
                product.AndroidId = info.inappId_google;
                product.IOSId = info.inappId_apple;
                if (info.consumble)
                {
                    product.Type = UM_InAppType.Consumable;
                }
                else
                {
                    product.Type = UM_InAppType.NonConsumable;
                }

                UltimateMobileSettings.Instance.InAppProducts.Add(product);
            }
            UM_InAppPurchaseManager.UpdatePlatfromsInAppSettings();

            IsInited = true;
        }
    }

    /// <summary>
    /// Reports true at once when the billing client is already connected, and reports nothing then
    /// if callBack is null. Otherwise it stores callBack and connects, and
    /// OnBillingConnectFinishedAction reports the result later. A second call before that report
    /// replaces the stored callback, so only the latest caller is told.
    /// </summary>
    public static void LoadStore(System.Action<bool> callBack = null)
    {
        if (IsInited == false)
        {
            Singleton<BillingManager>.Instance.init();
        }

        if (UM_InAppPurchaseManager.Client.IsConnected == true)
        {
            if (callBack != null)
            {
                callBack(true);
            }
        }

        else
        {
            Debug.Log("LoadStore");
            CallBack = callBack;

            // The handler is subscribed before Connect so that a result raised during Connect
            // still reaches it; the handler unsubscribes itself.
            UM_InAppPurchaseManager.Client.OnServiceConnected += OnBillingConnectFinishedAction;
            UM_InAppPurchaseManager.Client.Connect();
        }
    }

    /// <summary>
    /// Reports failure to the waiting LoadStore caller; CallBack is cleared before the call, so a
    /// later connection result cannot report to the same caller again.
    /// </summary>
    void timeOut()
    {
        Debug.Log("LoadStore timeOut");
        if (CallBack != null)
        {
            var callback = CallBack;
            CallBack = null;
            callback(false);
        }
    }

    /// <summary>
    /// Resends every stored purchase record to the checker. A record is dropped whenever the
    /// checker answers Ok, even when it rejects the receipt, so rejected receipts are not retried.
    /// callback hears only about records that were verified.
    /// </summary>
    public void PurchaseCheck(System.Action<string, bool, string> callback)
    {
        if (PurchaseDoc != null && PurchaseDoc.Root != null && PurchaseDoc.Root.Elements("purchaseinfo").Count() > 0)
        {
            // The elements are copied into an array so that RemovePurchaseInfo changing the
            // document does not disturb this loop.
            XElement[] arr = PurchaseDoc.Root.Elements("purchaseinfo").ToArray();
            foreach (var element in arr)
            {
                SendReceipt(element.Attribute("id").Value, element.Attribute("token").Value, element.Attribute("receipt").Value, (status, success, message) =>
                {
                    var info = BillingManager.GetProductDetailInfo(element.Attribute("id").Value);
                    if (status == HttpManager.HttpStatus.Ok)
                    {
                        RemovePurchaseInfo(element);
                    }
                    if (success == true)
                    {
                        if (callback != null)
                        {
                            callback(info.id, success, message);
                        }
                    }
                });
            }
        }
    }

    #region PurchaseRestore

    /// <summary>
    /// Holds the caller waiting on RestorePurchase; it is cleared before it is invoked.
    /// </summary>
    static System.Action restoreCallback = null;

    /// <summary>
    /// Acts only on iOS; on other platforms callback is never called. It first clears buyComplete,
    /// which drops any pending BuyItem callback and lets a new purchase start. It then holds the
    /// RestorePurchase loading key until OnRestoreFinished.
    /// </summary>
    public static void RestorePurchase(System.Action callback)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            buyComplete = null;

            restoreCallback = callback;
            UM_InAppPurchaseManager.Client.OnRestoreFinished += OnRestoreFinished;

            Loading.Enable("RestorePurchase");
            UM_InAppPurchaseManager.Client.RestorePurchases();
        }

    }

    /// <summary>
    /// Unsubscribes, releases the loading key and calls the stored callback once. The result is not
    /// checked, so the caller sees success and failure the same way.
    /// </summary>
    static void OnRestoreFinished(UM_BaseResult result)
    {
        UM_InAppPurchaseManager.Client.OnRestoreFinished -= OnRestoreFinished;

        Loading.Disable("RestorePurchase");
        var callback = restoreCallback;
        restoreCallback = null;

        if (callback != null)
        {
            callback();
        }
    }

    #endregion
    #region BillingConnection

    /// <summary>
    /// Static, so init's work runs once even if the BillingManager instance is recreated.
    /// </summary>
    static bool IsInited = false;

    private void Start()
    {
        // Keeps the manager alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }
    /// <summary>
    /// Unsubscribes itself so each Connect gets one report, then passes isSuccess to the LoadStore
    /// caller and clears it.
    /// </summary>
    static void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
    {
        UM_InAppPurchaseManager.Client.OnServiceConnected -= OnBillingConnectFinishedAction;
        Debug.Log("OnBillingConnectFinishedAction : " + result.message);

        if (CallBack != null)
        {
            CallBack(result.isSuccess);
            CallBack = null;
        }
    }
    #endregion

    #region BuyItem
    /// <summary>
    /// Holds the callback of the purchase in progress; while it is non-null, BuyItem refuses to
    /// start another purchase.
    /// </summary>
    static System.Action<bool, string> buyComplete = null;

    /// <summary>
    /// Checks three gates in order. Without a game service login it shows a login popup whose yes
    /// action connects; without a billing connection it returns; with a purchase already pending it
    /// returns. In all three cases callBack is never called. Otherwise it holds the BuyItem loading
    /// key and starts the purchase, and OnPurchaseFlowFinishedAction answers.
    /// </summary>
    public static void BuyItem(string productKey, System.Action<bool, string> callBack)
    {
        if (SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.IsConnected == false)
        {
            var popup = TBGameController.instance.SpawnUIScreen(TBWindowType.YesNoPopup, true).GetComponent<TBYesNoPopup>();
            popup.SetData(I2.Loc.ScriptLocalization.Get("LoginWarningPopup"), string.Empty, string.Empty);
            popup.SetCallback(() =>
            {
                SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.Connect();
            });

            return;
        }

        if (UM_InAppPurchaseManager.Client.IsConnected == false)
        {
            return;
        }

        if (buyComplete != null)
        {
            return;
        }
        Loading.Enable("BuyItem");
        buyComplete = callBack;

        // The handler is subscribed before Purchase and removes itself when the purchase finishes.
        UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnPurchaseFlowFinishedAction;
        UM_InAppPurchaseManager.Client.Purchase(productKey);
    }

    /// <summary>
    /// After a successful store purchase the receipt goes to the checker, and the buyer hears the
    /// checker's verdict rather than the store's. After a failure the buyer hears false with
    /// "error". Either way buyComplete is cleared and the loading key is released, which lets the
    /// next BuyItem through.
    /// </summary>
    static void OnPurchaseFlowFinishedAction(UM_PurchaseResult result)
    {
        UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnPurchaseFlowFinishedAction;

        if (result.isSuccess)
        {

            Singleton<BillingManager>.Instance.SendReceipt(result, (success, message) =>
            {
                if (buyComplete != null)
                {
                    buyComplete(success, message);
                }
                buyComplete = null;

                Loading.Disable("BuyItem");
            });
        }
        else
        {
            if (buyComplete != null)
            {
                buyComplete(result.isSuccess, "error");
            }
            buyComplete = null;

            Loading.Disable("BuyItem");
        }
    }
    #endregion

    /// <summary>
    /// Returns an empty struct when the SKU is not a registered product id. Otherwise it copies the
    /// price fields from the product's Android template, and logs a warning when that template is
    /// missing.
    /// </summary>
    public static ProductDetailInfo GetProductDetailInfo(string SKU)
    {
        ProductDetailInfo info = new ProductDetailInfo();

        if (UM_InAppPurchaseManager.GetProductById(SKU) == null)
            return info;

        // Android 에셋에 대한 설정입니다.

        GoogleProductTemplate product = UM_InAppPurchaseManager.GetProductById(SKU).AndroidTemplate;
        if (product != null)
        {
            info.priceCurrencyCode = product.PriceCurrencyCode;
            info.price = product.Price.ToString();
            info.localizedPrice = product.LocalizedPrice;
        }
        else
        {
            Debug.LogWarning("SKU : " + SKU + " NULL");
        }

        return info;
    }
    /// <summary>
    /// Writes the whole document to PlayerPrefs; it runs after each add or remove so the saved copy
    /// matches memory.
    /// </summary>
    public void SavePurchaseInfos()
    {
        PlayerPrefs.SetString("PurchaseInfo", PurchaseDoc.ToString());
    }

    /// <summary>
    /// Returns the existing element when one matches all three values, so resending the same
    /// purchase adds no duplicate; otherwise it adds and saves a new element. PurchaseDoc must
    /// already be loaded by init.
    /// </summary>
    public XElement CreatePurchaseInfo(string id, string token, string receipt)
    {
        var element = PurchaseDoc.Root.Elements("purchaseinfo").Where((e) => e.Attribute("id").Value == id && e.Attribute("token").Value == token && e.Attribute("receipt").Value == receipt).FirstOrDefault();
        if (element == null)
        {
            element = new XElement("purchaseinfo");
            XAttribute att = new XAttribute("id", id);
            XAttribute att1 = new XAttribute("token", token);
            XAttribute att2 = new XAttribute("receipt", receipt);
            element.Add(att);
            element.Add(att1);
            element.Add(att2);

            PurchaseDoc.Root.Add(element);

            SavePurchaseInfos();
        }
        return element;
    }

    public void RemovePurchaseInfo(XElement element)
    {
        // Matches by attribute values rather than by object, so it removes every equal record,
        // including one held by a different XElement.
        PurchaseDoc.Root.Elements("purchaseinfo").Where((e) => e.Attribute("id").Value == element.Attribute("id").Value && e.Attribute("token").Value == element.Attribute("token").Value && e.Attribute("receipt").Value == element.Attribute("receipt").Value).Remove();
        SavePurchaseInfos();
    }

    /// <summary>
    /// Parses the saved document, or builds an empty one with a resources root when nothing is
    /// saved.
    /// </summary>
    public void LoadPurchaseInfos()
    {
        if (PlayerPrefs.GetString("PurchaseInfo", string.Empty) != string.Empty)
        {
            PurchaseDoc = XDocument.Parse(PlayerPrefs.GetString("PurchaseInfo", string.Empty));
        }
        else
        {
            PurchaseDoc = new XDocument();
            PurchaseDoc.Declaration = new XDeclaration("1.0", "UTF-16", "no");
            XElement rootEle = new XElement("resources");
            PurchaseDoc.Add(rootEle);
        }
    }

    /// <summary>
    /// Chooses the store from whichever platform info is set. For Google the SKU, Token and OrderId
    /// are sent; for iOS the ProductIdentifier, TransactionIdentifier and Receipt are sent. Each
    /// purchase is recorded before the request, so a failed request leaves it for PurchaseCheck,
    /// and the record is dropped only on HTTP Ok. The WP8 and empty cases skip the checker and
    /// report the store's isSuccess directly.
    /// </summary>
    public void SendReceipt(UM_PurchaseResult result, System.Action<bool, string> callback)
    {
        if (result.Google_PurchaseInfo != null)
        {
            //go server => verify reciept
            XElement element = CreatePurchaseInfo(result.Google_PurchaseInfo.SKU, result.Google_PurchaseInfo.Token, result.Google_PurchaseInfo.OrderId);

            SendReceipt(result.Google_PurchaseInfo.SKU, result.Google_PurchaseInfo.Token, result.Google_PurchaseInfo.OrderId, (status, success, message) =>
            {
                if (status == HttpManager.HttpStatus.Ok)
                {

                    RemovePurchaseInfo(element);
                }

                if (callback != null)
                {
                    callback(success, message);
                }
            });
        }
        else if (result.IOS_PurchaseInfo != null)
        {
            //go server => verify reciept
            XElement element = CreatePurchaseInfo(result.IOS_PurchaseInfo.ProductIdentifier, result.IOS_PurchaseInfo.TransactionIdentifier, result.IOS_PurchaseInfo.Receipt);

            SendReceipt(result.IOS_PurchaseInfo.ProductIdentifier, result.IOS_PurchaseInfo.TransactionIdentifier, result.IOS_PurchaseInfo.Receipt, (status, success, message) =>
            {
                if (status == HttpManager.HttpStatus.Ok)
                {
                    RemovePurchaseInfo(element);
                }
                if (callback != null)
                {
                    callback(success, message);
                }
            });
        }
        else if (result.WP8_PurchaseInfo != null)
        {
            callback(result.isSuccess, result.WP8_PurchaseInfo.TransactionId);
        }
        else
        {
            callback(result.isSuccess, "None PurchaseInfo");
        }
    }

    /// <summary>
    /// Posts a JSON body with the package name and productId, plus token on Android or orderId
    /// elsewhere, each added only when it is not null. A reply counts as verified only when status
    /// is Ok and result.success is 1. Then verify_time and orderId go to RalvarenWebRequest
    /// (InputPayLoad, or VerifyiOSPurchase on iPhone), and that call's answer becomes the reported
    /// success. The status is passed on so callers can tell a delivered reply from a transport
    /// failure.
    /// </summary>
    public void SendReceipt(string productId, string token, string orderId, System.Action<HttpManager.HttpStatus, bool, string> callback)
    {
        Dictionary<string, string> test = new Dictionary<string, string>();
        test.Add("packageName", "com.synorio.catris");
        test.Add("productId", productId);
        // Android receipts are identified by token; elsewhere orderId is used, and for iOS it
        // carries the Receipt string.
        if (Application.platform == RuntimePlatform.Android)
        {
            if (token != null)
            {
                test.Add("token", token);
            }
        }
        else
        {
            if (orderId != null)
            {
                test.Add("orderId", orderId);
            }
        }

        var requestString = JSONObject.Serialize(test);
        byte[] req = System.Text.Encoding.UTF8.GetBytes(requestString);
        HttpManager.Post(ReceiptCheckerURL, req, (status, resopnes) =>
        {
            if (status == HttpManager.HttpStatus.Ok)
            {
                JSONObject jsonResponse = new JSONObject(System.Text.Encoding.UTF8.GetString(resopnes));
                if (jsonResponse.Get("result") != null)
                {
                    if (jsonResponse.GetJSONObject("result").Get("success") != null)
                    {
                        // A reply of {"result":{"success":1,...}} makes successPurchase true;
                        // success 0 or any other number reports false with an empty message.
                        bool successPurchase = jsonResponse.GetJSONObject("result").GetInt("success") == 1;
                        Int64 verifyTime = jsonResponse.GetJSONObject("result").GetLong("verify_time");
                        if (successPurchase == true)
                        {
                            if (Application.platform != RuntimePlatform.IPhonePlayer)
                            {
                                RalvarenWebRequest.InputPayLoad(productId, verifyTime, orderId, success =>
                                {
                                    if (callback != null)
                                        callback(status, success, string.Empty);
                                });
                            }
                            else
                            {
                                RalvarenWebRequest.VerifyiOSPurchase(productId, verifyTime, orderId, success =>
                                {
                                    if (callback != null)
                                        callback(status, success, string.Empty);
                                });
                            }
                        }
                        else
                        {
                            if (callback != null)
                            {
                                callback(status, successPurchase, string.Empty);
                            }
                        }
                    }
                    else
                    {
                        if (callback != null)
                        {
                            // A reply that has a result but no success field, like one without
                            // result at all, reports false with the status name.
                            callback(status, false, status.ToString());
                        }
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        callback(status, false, status.ToString());
                    }
                }
            }
            else
            {
                if (callback != null)
                {
                    callback(status, false, status.ToString());
                }
            }
        });
    }
    #endregion
}
