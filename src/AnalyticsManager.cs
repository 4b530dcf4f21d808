/*
 * Wraps the GameAnalytics SDK in a singleton that persists across scene loads. Init starts the SDK
 * once and traces an activation, app pause and resume trace deactivation and activation, and
 * TraceEvent forwards events unchanged.
 */
using UnityEngine;
using Toast.Analytics;

public class AnalyticsManager : Singleton<AnalyticsManager>
{
    static bool s_Init = false;

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void Init()
    {
        // s_Init is static, so repeat calls skip setup even across instances.
        if (!s_Init)
        {
            GameAnalytics.initializeSdk("YOUR_APP_KEY", "YOUR_COMPANY_ID", "1.0", false);
            s_Init = true;
            GameAnalytics.traceActivation();
        }
    }

    void OnApplicationPause(bool status)
    {
        if (status)
        {
            GameAnalytics.traceDeactivation();
        }
        else
        {
            GameAnalytics.traceActivation();
        }
    }

    public void TraceEvent(string eventType, string eventCode, string param1, string param2, double value, int level)
    {
        GameAnalytics.traceEvent(eventType, eventCode, param1, param2, value, level);
    }
}
