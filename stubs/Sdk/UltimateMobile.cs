// Stand-in for Ultimate Mobile (Stan's Assets): SA.Common.Pattern.Singleton<T>, the game service
// (UM_GameServiceManager: sign-in of a local player, leaderboards) and in-app billing
// (UM_InAppPurchaseManager and its client, UltimateMobileSettings, the product and result types).
// There is no store and no service behind it: Connect signs in this machine's player at once, the
// leaderboards keep the submitted bests in PlayerPrefs, and billing answers unpaid: every Purchase
// finishes unsuccessful and no product is purchased. Only SimulatePaidPurchase, which tests call,
// makes the client report a paid purchase.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T _instance = null;

        /// <summary>The T already in the scene, or else a new object holding one.</summary>
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                        DontDestroyOnLoad(_instance.gameObject);
                    }
                }
                return _instance;
            }
        }
    }
}

public enum UM_TimeSpan
{
    ALL_TIME
}

public enum UM_CollectionType
{
    GLOBAL
}

public class UM_PlayerTemplate
{
    public string PlayerId { get; private set; }

    public UM_PlayerTemplate(string playerId)
    {
        PlayerId = playerId;
    }
}

public class UM_Score
{
    public int Rank { get; private set; }

    public UM_Score(int rank)
    {
        Rank = rank;
    }
}

public class UM_Leaderboard
{
    readonly string id;

    public UM_Leaderboard(string id)
    {
        this.id = id;
    }

    /// <summary>The signed-in player's kept best with its rank among the kept scores; null
    /// before the player has one.</summary>
    public UM_Score GetCurrentPlayerScore(UM_TimeSpan timeSpan, UM_CollectionType collection)
    {
        UM_GameServiceManager service = UM_GameServiceManager.Instance;
        Dictionary<string, long> scores = UM_GameServiceManager.LoadScores(id);
        long best;
        if (!service.IsConnected || !scores.TryGetValue(service.Player.PlayerId, out best))
        {
            return null;
        }
        int rank = 1;
        foreach (long score in scores.Values)
        {
            if (score > best)
            {
                rank++;
            }
        }
        return new UM_Score(rank);
    }
}

public class UM_GameServiceManager : SA.Common.Pattern.Singleton<UM_GameServiceManager>
{
    /// <summary>Raised when Connect signs the player in.</summary>
    public static event Action OnPlayerConnected;

    /// <summary>Leaderboard ids ShowLeaderBoardUI was asked for, in order (the stand-in has no UI).</summary>
    public readonly List<string> shownLeaderboards = new List<string>();

    UM_PlayerTemplate player = null;

    public bool IsConnected { get { return player != null; } }

    public UM_PlayerTemplate Player { get { return player; } }

    /// <summary>Signs in the local player of this machine, who keeps the same PlayerId.</summary>
    public void Connect()
    {
        if (player != null)
        {
            return;
        }
        player = new UM_PlayerTemplate("player_" + SystemInfo.deviceUniqueIdentifier);
        if (OnPlayerConnected != null)
        {
            OnPlayerConnected();
        }
    }

    public UM_Leaderboard GetLeaderboard(string leaderboardId)
    {
        return new UM_Leaderboard(leaderboardId);
    }

    /// <summary>Keeps the score when it beats the player's best on that leaderboard.</summary>
    public void SubmitScore(string leaderboardId, long score)
    {
        if (!IsConnected)
        {
            return;
        }
        Dictionary<string, long> scores = LoadScores(leaderboardId);
        long best;
        if (scores.TryGetValue(player.PlayerId, out best) && best >= score)
        {
            return;
        }
        scores[player.PlayerId] = score;
        List<string> entries = new List<string>();
        foreach (var pair in scores)
        {
            entries.Add(pair.Key + "=" + pair.Value);
        }
        PlayerPrefs.SetString("UM_Leaderboard_" + leaderboardId, string.Join("/", entries.ToArray()));
        PlayerPrefs.Save();
    }

    /// <summary>The kept scores are local, so there is nothing to fetch.</summary>
    public void LoadLeaderboardsInfo()
    {
    }

    public void ShowLeaderBoardUI(string leaderboardId)
    {
        shownLeaderboards.Add(leaderboardId);
        Debug.Log("UM ShowLeaderBoardUI : " + leaderboardId);
    }

    internal static Dictionary<string, long> LoadScores(string leaderboardId)
    {
        Dictionary<string, long> scores = new Dictionary<string, long>();
        foreach (string entry in PlayerPrefs.GetString("UM_Leaderboard_" + leaderboardId, string.Empty).Split('/'))
        {
            int split = entry.LastIndexOf('=');
            if (split > 0)
            {
                scores[entry.Substring(0, split)] = long.Parse(entry.Substring(split + 1));
            }
        }
        return scores;
    }
}

#region Billing

public enum UM_InAppType
{
    Consumable,
    NonConsumable
}

public class GoogleProductTemplate
{
    public string SKU;
    public float Price;
    public string PriceCurrencyCode;
    public string LocalizedPrice;
}

public class UM_InAppProduct
{
    public string id;
    public string AndroidId;
    public string IOSId;
    public UM_InAppType Type;
    public GoogleProductTemplate AndroidTemplate;
}

public class UltimateMobileSettings
{
    static UltimateMobileSettings instance = null;

    public static UltimateMobileSettings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new UltimateMobileSettings();
            }
            return instance;
        }
    }

    public List<UM_InAppProduct> InAppProducts = new List<UM_InAppProduct>();
}

public class UM_BaseResult
{
    public bool isSuccess;
}

public class UM_BillingConnectionResult : UM_BaseResult
{
    public string message;
}

public class GooglePurchaseTemplate
{
    public string SKU;
    public string OrderId;
    public string Token;
}

public class IOSStoreKitResult
{
    public string ProductIdentifier;
    public string TransactionIdentifier;
    public string Receipt;
}

public class WP8PurchseResponce
{
    public string TransactionId;
}

public class UM_PurchaseResult : UM_BaseResult
{
    public GooglePurchaseTemplate Google_PurchaseInfo;
    public IOSStoreKitResult IOS_PurchaseInfo;
    public WP8PurchseResponce WP8_PurchaseInfo;
}

/// <summary>The billing client. It lives on a scene object, so a restarted player gets a new,
/// unconnected one.</summary>
public class UM_InAppPurchaseClient : MonoBehaviour
{
    public event Action<UM_BillingConnectionResult> OnServiceConnected;
    public event Action<UM_PurchaseResult> OnPurchaseFinished;
    public event Action<UM_BaseResult> OnRestoreFinished;

    readonly HashSet<string> purchased = new HashSet<string>();

    public bool IsConnected { get; private set; }

    public void Connect()
    {
        IsConnected = true;
        if (OnServiceConnected != null)
        {
            OnServiceConnected(new UM_BillingConnectionResult { isSuccess = true, message = "connected" });
        }
    }

    /// <summary>The stand-in store takes no payment: the purchase finishes unsuccessful.</summary>
    public void Purchase(string productId)
    {
        if (OnPurchaseFinished != null)
        {
            OnPurchaseFinished(new UM_PurchaseResult { isSuccess = false });
        }
    }

    /// <summary>For tests only: finishes a purchase of productId as paid, with the purchase info
    /// of the current platform filled in.</summary>
    public void SimulatePaidPurchase(string productId)
    {
        UM_InAppProduct product = UM_InAppPurchaseManager.GetProductById(productId);
        string receipt = Guid.NewGuid().ToString("N");
        UM_PurchaseResult result = new UM_PurchaseResult { isSuccess = true };
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            string sku = product != null && !string.IsNullOrEmpty(product.IOSId) ? product.IOSId : productId;
            result.IOS_PurchaseInfo = new IOSStoreKitResult { ProductIdentifier = sku, TransactionIdentifier = receipt.Substring(0, 16), Receipt = receipt };
        }
        else
        {
            string sku = product != null && !string.IsNullOrEmpty(product.AndroidId) ? product.AndroidId : productId;
            result.Google_PurchaseInfo = new GooglePurchaseTemplate { SKU = sku, OrderId = "GPA." + receipt.Substring(0, 16), Token = receipt };
        }
        if (product != null && product.Type == UM_InAppType.NonConsumable)
        {
            purchased.Add(productId);
        }
        if (OnPurchaseFinished != null)
        {
            OnPurchaseFinished(result);
        }
    }

    /// <summary>Restores what was purchased as paid (nothing unless a test paid): the restore
    /// itself succeeds.</summary>
    public void RestorePurchases()
    {
        if (OnRestoreFinished != null)
        {
            OnRestoreFinished(new UM_BaseResult { isSuccess = true });
        }
    }

    public bool IsProductPurchased(string productId)
    {
        return purchased.Contains(productId);
    }
}

public static class UM_InAppPurchaseManager
{
    static UM_InAppPurchaseClient client = null;

    public static UM_InAppPurchaseClient Client
    {
        get
        {
            if (client == null)
            {
                client = new GameObject("UM_InAppPurchaseClient").AddComponent<UM_InAppPurchaseClient>();
            }
            return client;
        }
    }

    public static UM_InAppProduct GetProductById(string id)
    {
        return UltimateMobileSettings.Instance.InAppProducts.Find(p => p.id == id);
    }

    /// <summary>Hands the products to the platform store, which prices each: the stand-in
    /// price is 0.99 USD plus one per place in the list.</summary>
    public static void UpdatePlatfromsInAppSettings()
    {
        List<UM_InAppProduct> products = UltimateMobileSettings.Instance.InAppProducts;
        for (int i = 0; i < products.Count; i++)
        {
            float price = 0.99f + i;
            products[i].AndroidTemplate = new GoogleProductTemplate { SKU = products[i].AndroidId, Price = price, PriceCurrencyCode = "USD", LocalizedPrice = "$" + price.ToString("0.00") };
        }
    }
}

#endregion
