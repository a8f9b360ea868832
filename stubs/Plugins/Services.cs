// Stand-ins for the outside SDKs of the game's services: Facebook (initialises and does nothing more),
// AWS Mobile Analytics, AppsFlyer and Flurry (accept events and send nothing), LeanTween (moves its value
// over its duration on the frame loop), and empty namespaces for SDKs that src/ only names in a using
// line (Google Play Games utilities, BestHTTP, I2 Localization, ootii Messages, TeamUtility input,
// GameSparks, LitJson, Cymetec BI).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }
        public static void ActivateApp() { }
    }
}

namespace Amazon
{
    public sealed class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1", "US East (Virginia)");
        RegionEndpoint(string systemName, string displayName) { SystemName = systemName; DisplayName = displayName; }
        public string SystemName { get; }
        public string DisplayName { get; }
        public override string ToString() { return SystemName; }
    }

    public static class UnityInitializer
    {
        public static void AttachToGameObject(GameObject gameObject) { }
    }
}

namespace Amazon.Runtime
{
    public abstract class AWSCredentials { }
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : Runtime.AWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) { IdentityPoolId = identityPoolId; }
        public string IdentityPoolId { get; }
    }
}

namespace Amazon.MobileAnalytics.MobileAnalyticsManager
{
    public interface IEvent
    {
        string MarshallToJson();
    }

    public class CustomEvent : IEvent
    {
        readonly string m_EventType;
        readonly Dictionary<string, string> m_Attributes = new Dictionary<string, string>();
        readonly Dictionary<string, double> m_Metrics = new Dictionary<string, double>();
        public CustomEvent(string eventType) { m_EventType = eventType; }
        public void AddAttribute(string attributeName, string attributeValue) { m_Attributes[attributeName] = attributeValue; }
        public void AddMetric(string metricName, double metricValue) { m_Metrics[metricName] = metricValue; }
        public string MarshallToJson() { return EventJson.Write(m_EventType, m_Attributes, m_Metrics); }
    }

    public class MonetizationEvent : IEvent
    {
        public int? Quantity { get; set; }
        public double? ItemPrice { get; set; }
        public string ProductId { get; set; }
        public string ItemPriceFormatted { get; set; }
        public string Store { get; set; }
        public string TransactionId { get; set; }
        public string Currency { get; set; }
        public string MarshallToJson()
        {
            var attributes = new Dictionary<string, string> { { "_product_id", ProductId }, { "_item_price_formatted", ItemPriceFormatted }, { "_store", Store }, { "_transaction_id", TransactionId }, { "_currency", Currency } };
            var metrics = new Dictionary<string, double>();
            if (Quantity.HasValue) metrics["_quantity"] = Quantity.Value;
            if (ItemPrice.HasValue) metrics["_item_price"] = ItemPrice.Value;
            return EventJson.Write("_monetization.purchase", attributes, metrics);
        }
    }

    static class EventJson
    {
        internal static string Write(string eventType, Dictionary<string, string> attributes, Dictionary<string, double> metrics)
        {
            var sb = new StringBuilder("{\"eventType\":").Append(Quote(eventType)).Append(",\"attributes\":{");
            sb.Append(string.Join(",", attributes.Where(a => a.Value != null).Select(a => Quote(a.Key) + ":" + Quote(a.Value))));
            sb.Append("},\"metrics\":{");
            sb.Append(string.Join(",", metrics.Select(m => Quote(m.Key) + ":" + m.Value.ToString("R", CultureInfo.InvariantCulture))));
            return sb.Append("}}").ToString();
        }
        static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s ?? "")
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            return sb.Append('"').ToString();
        }
    }

    public class MobileAnalyticsErrorEventArgs : EventArgs
    {
        public string ClassName { get; }
        public string ErrorMessage { get; }
        public Exception Exception { get; }
        public List<IEvent> UndeliveredEvents { get; }
    }

    /// Accepts events and sends nothing, so it never reports a delivery error.
    public class MobileAnalyticsManager
    {
        static readonly Dictionary<string, MobileAnalyticsManager> s_Instances = new Dictionary<string, MobileAnalyticsManager>();
        MobileAnalyticsManager() { }

        public static MobileAnalyticsManager GetOrCreateInstance(string appID, Runtime.AWSCredentials credential, RegionEndpoint regionEndpoint)
        {
            if (!s_Instances.TryGetValue(appID, out MobileAnalyticsManager m)) s_Instances[appID] = m = new MobileAnalyticsManager();
            return m;
        }

        public event EventHandler<MobileAnalyticsErrorEventArgs> MobileAnalyticsErrorEvent;
        public void RecordEvent(IEvent evt) { }
        public void PauseSession() { }
        public void ResumeSession() { }
    }
}

/// AppsFlyer attribution: accepts events and sends nothing; no conversion data ever arrives.
public static class AppsFlyer
{
    public static void setIsDebug(bool shouldEnable) { }
    public static void setAppsFlyerKey(string key) { }
    public static void setAppID(string appleAppId) { }
    public static void init(string devKey) { }
    public static void loadConversionData(string callbackObject) { }
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { }
}

namespace KHD
{
    /// Flurry analytics: accepts events and sends nothing.
    public class FlurryAnalytics
    {
        public static FlurryAnalytics Instance { get; } = new FlurryAnalytics();
        FlurryAnalytics() { }
        public bool replicateDataToUnityAnalytics { get; set; }
        public void StartSession(string iOSApiKey, string androidApiKey, bool sendErrorsToFlurry) { }
        public void SetDebugLogEnabled(bool enabled) { }
        public void SetAppVersion(string appVersion) { }
        public void SetUserId(string userId) { }
        public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters) { }
    }

    public static class FlurryAnalyticsAndroid
    {
        public static void LogPayment(string productName, string productId, int quantity, double price, string currency, string transactionId, Dictionary<string, string> parameters) { }
    }
}

/// LeanTween: a value tween moves from its start to its end over its duration on the frame loop, calling
/// back each frame; it stops when its GameObject is destroyed.
public static class LeanTween
{
    public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
    {
        var d = new LTDescr(gameObject, time, t => callOnUpdate(Vector3.Lerp(from, to, t)));
        LeanTweenRunner.Add(d);
        return d;
    }
}

public class LTDescr
{
    internal readonly GameObject m_GameObject;
    internal readonly float m_Duration;
    internal readonly Action<float> m_Apply;
    internal float m_Elapsed;
    internal LTDescr(GameObject gameObject, float duration, Action<float> apply) { m_GameObject = gameObject; m_Duration = duration; m_Apply = apply; }
}

class LeanTweenRunner : MonoBehaviour
{
    static LeanTweenRunner s_Runner;
    readonly List<LTDescr> m_Tweens = new List<LTDescr>();

    internal static void Add(LTDescr d)
    {
        if (s_Runner == null)
        {
            var go = new GameObject("~LeanTween");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            s_Runner = go.AddComponent<LeanTweenRunner>();
        }
        s_Runner.m_Tweens.Add(d);
    }

    void Update()
    {
        foreach (LTDescr d in m_Tweens.ToArray())
        {
            if (d.m_GameObject == null) { m_Tweens.Remove(d); continue; }
            d.m_Elapsed += Time.deltaTime;
            bool done = d.m_Elapsed >= d.m_Duration;
            if (done) m_Tweens.Remove(d);
            try { d.m_Apply(done ? 1f : d.m_Elapsed / d.m_Duration); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

// SDKs that src/ only names in a using line: an internal type makes each namespace exist.
namespace GooglePlayGames.OurUtils { static class ServicesStandIn { } }
namespace BestHTTP { static class ServicesStandIn { } }
namespace BestHTTP.JSON { static class ServicesStandIn { } }
namespace I2.Loc { static class ServicesStandIn { } }
namespace com.ootii.Messages { static class ServicesStandIn { } }
namespace TeamUtility.IO { static class ServicesStandIn { } }
namespace GameSparks.Api.Requests { static class ServicesStandIn { } }
namespace GameSparks.Api.Responses { static class ServicesStandIn { } }
namespace LitJson { static class ServicesStandIn { } }
namespace com.cymetec.bi.core { static class ServicesStandIn { } }
namespace com.cymetec.bi.core.util.cache { static class ServicesStandIn { } }
namespace Com.Cymetec.BiCore.tracking { static class ServicesStandIn { } }
