// Stand-ins for the analytics SDKs: Toast Analytics (Toast.Analytics.GameAnalytics) and IGAWorks
// (IgaworksUnityAOS.IgaworksUnityPluginAOS.Adbrix/LiveOps on Android, AdBrixPluginIOS and
// LiveOpsPluginIOS on iOS). Nothing is sent anywhere: each call is shown on stderr, as
// "method(arg1, arg2, ...)", and the Android ones are also recorded in the public static list `calls`
// of their class.
using System;
using System.Collections.Generic;

static class CallRecord
{
    internal static void Add(List<string> calls, string method, params object[] args)
    {
        string call = method + "(" + string.Join(", ", args) + ")";
        if (calls != null)
        {
            calls.Add(call);
        }
        Console.Error.WriteLine("Analytics: " + call);
    }
}

namespace Toast.Analytics
{
    public static class GameAnalytics
    {
        public static readonly List<string> calls = new List<string>();

        public static void initializeSdk(string appKey, string companyId, string appVersion, bool useLoggingUserId)
        {
            CallRecord.Add(calls, "initializeSdk", appKey, companyId, appVersion, useLoggingUserId);
        }

        public static void traceActivation()
        {
            CallRecord.Add(calls, "traceActivation");
        }

        public static void traceDeactivation()
        {
            CallRecord.Add(calls, "traceDeactivation");
        }

        public static void traceEvent(string eventType, string eventCode, string param1, string param2, double value, int level)
        {
            CallRecord.Add(calls, "traceEvent", eventType, eventCode, param1, param2, value, level);
        }
    }
}

namespace IgaworksUnityAOS
{
    public class IgaworksUnityPluginAOS
    {
        public class Adbrix
        {
            public static readonly List<string> calls = new List<string>();

            public static void firstTimeExperience(string activityName)
            {
                CallRecord.Add(calls, "firstTimeExperience", activityName);
            }

            public static void retention(string activityName)
            {
                CallRecord.Add(calls, "retention", activityName);
            }
        }

        public class LiveOps
        {
            public static readonly List<string> calls = new List<string>();

            public static void destroyAllPopups()
            {
                CallRecord.Add(calls, "destroyAllPopups");
            }
        }
    }
}

public class AdBrixPluginIOS
{
    public static void FirstTimeExperience(string name)
    {
        CallRecord.Add(null, "FirstTimeExperience", name);
    }

    public static void Retention(string name)
    {
        CallRecord.Add(null, "Retention", name);
    }
}

public class LiveOpsPluginIOS
{
    public static void LiveOpsPopupDestroyAllPopups()
    {
        CallRecord.Add(null, "LiveOpsPopupDestroyAllPopups");
    }
}
