// Stand-in for Unity's web and asset-bundle classes: WWW, AssetBundle, AssetBundleManifest and
// UnityEngine.Networking's UnityWebRequest. A request is a real HTTP call (HttpClient; "file://" reads
// the local file) that finishes on the frame loop. An asset bundle is only its name: a load gives a
// placeholder, or the text asset under data/bundles/<bundle>/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Url;
        readonly WebTransfer m_Transfer;
        AssetBundle m_Bundle;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            m_Transfer = new WebTransfer(postData == null ? "GET" : "POST", url, headers, postData, 0);
        }

        public bool isDone { get { return m_Transfer.done; } }
        public override bool keepWaiting { get { return !isDone; } }
        // The results read as soon as the response is in (a local file at once); empty before.
        public string error { get { return m_Transfer.result?.error; } }
        public byte[] bytes { get { return m_Transfer.result?.data ?? new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }
        /// The bundle named after the last segment of the URL; the bytes are not read.
        public AssetBundle assetBundle
        {
            get
            {
                WebTransfer.Response r = m_Transfer.result;
                if (r == null || r.error != null) return null;
                return m_Bundle ?? (m_Bundle = new AssetBundle(WebTransfer.LastSegment(m_Url)));
            }
        }
        public void Dispose() { m_Transfer.Cancel(); }
    }

    public sealed class AssetBundle : Object
    {
        internal AssetBundle(string bundleName) { name = bundleName; }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        /// A text asset from data/bundles/<bundle>/ (null if missing), else a placeholder.
        public Object LoadAsset(string name, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string folder = Path.Combine("bundles", this.name);
                TextAsset text = TextAsset.Load(folder, name);
                if (text == null && (name.Contains('/') || Path.HasExtension(name)))
                    text = TextAsset.Load(folder, Path.GetFileNameWithoutExtension(name));
                if (text != null || type == typeof(TextAsset)) return text;
            }
            string assetName = Path.GetFileName(name);
            if (type == typeof(GameObject) || type == typeof(Object)) return Engine.CreatePrefabPlaceholder(assetName);
            if (typeof(Component).IsAssignableFrom(type)) return Engine.CreatePrefabPlaceholder(assetName).GetComponent(type);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = assetName;
            return asset;
        }

        public void Unload(bool unloadAllLoadedObjects) { DestroyNow(); }
    }

    /// Held by the AssetBundleManager stand-in.
    public sealed class AssetBundleManifest : Object { }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly string m_Method;
        readonly byte[] m_Body;
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        WebTransfer m_Transfer;
        UnityWebRequestAsyncOperation m_Operation;

        UnityWebRequest(string url, string method, byte[] body, string contentType)
        {
            this.url = url;
            m_Method = method;
            m_Body = body;
            if (contentType != null) m_Headers["Content-Type"] = contentType;
            downloadHandler = new DownloadHandlerBuffer();
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", null, null); }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            return new UnityWebRequest(uri, "POST", WebTransfer.EncodeForm(formFields), WebTransfer.FormType);
        }

        public string url { get; set; }
        /// In seconds; 0 waits for ever.
        public int timeout { get; set; }
        DownloadHandler m_Handler;
        public DownloadHandler downloadHandler
        {
            get { return m_Handler; }
            set { m_Handler = value; if (value != null) value.m_Request = this; }
        }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) return m_Operation;
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Transfer = new WebTransfer(m_Method, url, m_Headers, m_Body, timeout);
            m_Transfer.onDone = m_Operation.Complete;
            return m_Operation;
        }
        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        internal WebTransfer.Response result { get { return m_Transfer != null && m_Transfer.done ? m_Transfer.result : null; } }

        public string error { get { return result?.error; } }

        public string GetResponseHeader(string name)
        {
            return result != null && result.headers.TryGetValue(name, out string v) ? v : null;
        }
        public Dictionary<string, string> GetResponseHeaders() { return result?.headers; }

        public void Dispose() { m_Transfer?.Cancel(); }
    }

    public abstract class DownloadHandler
    {
        internal UnityWebRequest m_Request;
        public byte[] data { get { return m_Request?.result?.data; } }
        public string text { get { byte[] d = data; return d == null ? null : Encoding.UTF8.GetString(d); } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler.text; }
    }

    /// One HTTP call (or local file read), started at once; done turns true on the frame loop.
    internal sealed class WebTransfer
    {
        internal const string FormType = "application/x-www-form-urlencoded";
        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.All,
        }) { Timeout = Timeout.InfiniteTimeSpan };
        internal static readonly List<WebTransfer> s_Pending = new List<WebTransfer>();
        static Runner s_Runner;

        internal sealed class Response
        {
            public long status;
            public string reason = "";
            public byte[] data = new byte[0];
            public string error;
            public bool networkError;
            public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        readonly Task<Response> m_Task;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Aborted;
        internal bool done;
        internal Action onDone;

        internal WebTransfer(string method, string url, Dictionary<string, string> headers, byte[] body, int timeoutSeconds)
        {
            if (timeoutSeconds > 0) m_Cancel.CancelAfter(timeoutSeconds * 1000);
            m_Task = url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                ? Task.FromResult(ReadFile(url.Substring("file://".Length)))
                : Fetch(method, url, headers, body, m_Cancel.Token);
            s_Pending.Add(this);
            if (s_Runner == null)
            {
                var go = new GameObject("UnityWebRequest") { hideFlags = HideFlags.HideAndDontSave };
                Object.DontDestroyOnLoad(go);
                s_Runner = go.AddComponent<Runner>();
                s_Runner.StartCoroutine(Runner.Poll());
            }
        }

        /// The response once it is in, else null.
        internal Response result { get { return m_Task.IsCompleted ? m_Task.Result : null; } }
        internal void Cancel()
        {
            if (m_Task.IsCompleted) return;
            m_Aborted = true;
            m_Cancel.Cancel();
        }

        static Response ReadFile(string path)
        {
            if (!File.Exists(path)) return new Response { error = "Couldn't open file " + path, networkError = true };
            return new Response { status = 200, reason = "OK", data = File.ReadAllBytes(path) };
        }

        async Task<Response> Fetch(string method, string url, Dictionary<string, string> headers, byte[] body, CancellationToken cancel)
        {
            var r = new Response();
            try
            {
                var msg = new HttpRequestMessage(new HttpMethod(method), url);
                string contentType = FormType;
                if (headers != null)
                    foreach (var kv in headers)
                    {
                        if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = kv.Value;
                        else msg.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    }
                if (body != null)
                {
                    msg.Content = new ByteArrayContent(body);
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                using (HttpResponseMessage res = await s_Client.SendAsync(msg, cancel).ConfigureAwait(false))
                {
                    r.status = (long)res.StatusCode;
                    r.reason = res.ReasonPhrase ?? "";
                    r.data = await res.Content.ReadAsByteArrayAsync(cancel).ConfigureAwait(false);
                    foreach (var h in res.Headers.Concat(res.Content.Headers)) r.headers[h.Key] = string.Join(", ", h.Value);
                    if (r.status >= 400) r.error = r.status + " " + r.reason;
                }
            }
            catch (Exception e)
            {
                r.networkError = true;
                r.error = e is OperationCanceledException ? (m_Aborted ? "Request aborted" : "Request timeout")
                    : e is HttpRequestException h && h.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host"
                    : e is UriFormatException || e is ArgumentException || e is InvalidOperationException ? "Malformed URL"
                    : "Cannot connect to destination host";
            }
            return r;
        }

        internal static byte[] EncodeForm(IEnumerable<KeyValuePair<string, string>> fields)
        {
            return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""))));
        }

        internal static string LastSegment(string url)
        {
            string path = url.Split('?', '#')[0].TrimEnd('/');
            return Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
        }

        /// Hidden behaviour whose coroutine finishes the transfers whose response is in, once a frame.
        sealed class Runner : MonoBehaviour
        {
            internal static IEnumerator Poll()
            {
                while (true)
                {
                    foreach (WebTransfer t in s_Pending.ToArray())
                    {
                        if (!t.m_Task.IsCompleted) continue;
                        s_Pending.Remove(t);
                        t.done = true;
                        try { t.onDone?.Invoke(); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
                    yield return null;
                }
            }
        }
    }
}
