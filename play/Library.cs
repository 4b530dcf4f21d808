using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The library example instead of the game (the host's "library" argument): the parts that no window calls, each
/// with its result in the log (stderr). Two AsyncWebRequest calls to the game server, the country, and a
/// ProductButton on a button of the canvas ("Canvas/ProductButton"), whose tap buys its product and traces the
/// purchase event.
/// </summary>
public static class Library
{
    public static void Scene()
    {
        GameObject canvas = Boot.UIRoot();
        canvas.SetActive(true);

        AsyncWebRequest.Post(RalvarenWebRequest.url, new Dictionary<string, string>(), (status, data) => Debug.Log("AsyncWebRequest.Post: " + status + " \"" + data + "\""));
        AsyncWebRequest.Get(RalvarenWebRequest.url, null, (status, data) => Debug.Log("AsyncWebRequest.Get: " + status + " \"" + data + "\""));
        Debug.Log("CountryFunction.GetCountry: " + CountryFunction.GetCountry());

        // The price comes from the store, and a purchase needs a signed-in player.
        ProductTable.LoadTable();
        BillingManager.LoadStore();
        UM_GameServiceManager.Instance.Connect();

        GameObject button = new GameObject("ProductButton");
        button.SetActive(false);
        button.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 100);
        button.transform.SetParent(canvas.transform, false);
        button.AddComponent<Image>();
        button.AddComponent<Button>();
        ProductButton product = button.AddComponent<ProductButton>();
        product.productID = ProductTable.products.Keys.First();
        GameObject price = new GameObject("Price");
        price.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 100);
        price.transform.SetParent(button.transform, false);
        product.txt_price = price.AddComponent<Text>();
        product.buyAction = new ProductButton.BuyCallBack();
        product.buyAction.AddListener((id, success, message) =>
        {
            Debug.Log("ProductButton.buyAction: " + id + ", " + success + ", " + message);
            Singleton<AnalyticsManager>.Instance.TraceEvent("purchase", id, success ? "success" : "fail", message, 0, 1);
        });
        button.AddComponent<BuyClick>().product = product;
        button.SetActive(true);
    }

    /// <summary>The button's click, as the onClick entry of a prefab would call ProductButton.OnClickButton.</summary>
    class BuyClick : MonoBehaviour, IPointerClickHandler
    {
        public ProductButton product;

        public void OnPointerClick(PointerEventData eventData)
        {
            product.OnClickButton();
        }
    }
}
