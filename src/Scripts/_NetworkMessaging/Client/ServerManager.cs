/*
 * Sends game commands to one HTTP endpoint and routes the replies back to callers, as a single
 * persistent Unity component. Each SendMSG_ method builds a JSON command and passes it to
 * SendHTTPMessage. That request goes to SendWWWMessageEnum, which AES-CBC encrypts the payload
 * with a fresh IV, posts it, and retries for up to ten seconds. WWWResponseReceived then decrypts
 * and parses the reply, shows a disconnect popup on failure, and otherwise hands it to
 * ServerResponseHandler. The wwwHeaders dictionary is shared across requests and carries the
 * session ID taken from earlier responses, so the order of the login and create calls decides
 * which session header is sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
public partial class ServerManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for the singleton; it is only assigned inside the Instance getter.
    /// </summary>
    private static ServerManager instance;
    /// <summary>
    /// Creates the manager on first access by adding it to a new GameObject that survives scene
    /// loads, so callers never need to place it in a scene.
    /// </summary>
    public static ServerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject { name = "ServerManager" }.AddComponent<ServerManager>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }
    /// <summary>
    /// Extra headers copied onto every request. Null means no session is held and lets the next
    /// suitable response supply an X-LDM-SESSIONID value. An empty dictionary sends nothing, but it
    /// also blocks that capture.
    /// </summary>
    public Dictionary<string, string> wwwHeaders;
    private float callTimer;
    /// <summary>
    /// Receives every response that parsed and reported success, together with the source tag, for
    /// per-command processing.
    /// </summary>
    ServerResponseHandler m_serverResponder = new ServerResponseHandler();
    private void Awake()
    {
        // Keeps the manager alive across scene loads even when Awake runs on an instance that was
        // not created through Instance.
        DontDestroyOnLoad(gameObject);
    }
    void OnApplicationFocus(bool focused)
    {
        // Regaining focus resyncs the server clock first, because time may have passed while the
        // app was in the background.
        if (focused)
            DBTimeHelper.UpdateTimeFromServer();

        Debug.Log("App " + (focused ? "focused" : "backgrounded"));

        if (LocalNotificationManager.Instance != null)
        {
            // Local notifications are only queued while the app is away. Going to the background
            // rebuilds the queue when permission is granted and clears it when refused.
            if (!focused)
            {
                LocalNotificationManager.Instance.RequestPermission((permitted) =>
                {
                    if (permitted)
                    {
                        LocalNotificationManager.Instance.ClearAndBuildLocalNotificationQueue();
                    }
                    else
                    {
                        LocalNotificationManager.Instance.ClearNotificationQueue();
                    }
                });
            }
            else
            {
                // Returning to the foreground drops any queued notifications so they cannot fire
                // while the player is in the game.
                LocalNotificationManager.Instance.ClearNotificationQueue();
            }
        }

    }
    void OnApplicationQuit()
    {
        if (LocalNotificationManager.Instance != null)
        {
            // Quitting rebuilds the queue without asking for permission again, so reminders stay
            // scheduled after exit.
            LocalNotificationManager.Instance.ClearAndBuildLocalNotificationQueue();
        }
    }
    /// <summary>
    /// Leaves wwwHeaders as a new empty dictionary rather than null. Because of that, a later
    /// response will not store a session ID until a login request resets the headers to null.
    /// </summary>
    public void ClearData()
    {
        if (wwwHeaders != null)
        {
            wwwHeaders.Clear();
        }
        wwwHeaders = new Dictionary<string, string>();
    }
    /// <summary>
    /// Convenience wrapper for callers that only want the parsed response object and not the raw
    /// text callback.
    /// </summary>
    public void SendHTTPMessage(string fieldName, string fieldString, string source, Action<ServerObjects.ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
    {
        SendWWWMessage(fieldName, fieldString, source, null, processedCallback, showSmallLoad);
    }

    public void SendWWWMessage(string fieldName, string fieldString, string source, Action<string> callback = null, Action<ServerObjects.ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
    {
        // The payload is logged in clear text unless it contains a quoted "password" key, in which
        // case "[redacted]" is printed instead.
        Debug.Log("<color=green>[SERVER MANAGER] --> </color> sending message: " + fieldName + ": " + (fieldString != null && fieldString.Contains("\"password\"") ? "[redacted]" : fieldString));
        StartCoroutine(SendWWWMessageEnum(fieldName, fieldString, source, callback, processedCallback, showSmallLoad));
    }

    /// <summary>
    /// Runs the request in its own coroutine and signals completion through onComplete. This lets
    /// the caller poll every frame and show the loading indicator while it waits.
    /// </summary>
    private IEnumerator SendCoroutine(UnityWebRequest www, Action onComplete)
    {
        yield return www.Send();
        onComplete();
    }

    /// <summary>
    /// When true, every request body is encrypted and sent with its IV in the ivBase64 request
    /// header.
    /// </summary>
    static bool useEncryption = true;
    /// <summary>
    /// Posts one command, retries failed attempts until a ten-second deadline, updates the session
    /// header, reports slow or failed calls to analytics, and always ends by passing the final
    /// request to WWWResponseReceived.
    /// </summary>
    public IEnumerator SendWWWMessageEnum(string fieldName, string fieldString, string source, Action<string> callback = null, Action<ServerObjects.ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
    {
        bool showingLoad = false;
        float startSend = Time.realtimeSinceStartup;
        // The small loading indicator and the delay analytics event both trigger only when a call
        // is still running two seconds after it started.
        float showLoadTime = startSend + 2.0f;

        string ivBase64 = null;
        // The payload is encrypted once, so every retry sends the same ciphertext and IV. The form
        // field name is fieldName, which is "json" for every SendMSG_ method here.
        Dictionary<string, string> postData = new Dictionary<string, string>() { { fieldName, (useEncryption ? BouncyCastleEncrypt(fieldString, out ivBase64) : fieldString) } };

        int retryCount = 0;
        int maxRetries = 10;
        float retryDelay = 0.1f;

        UnityWebRequest www = null;
        // The deadline covers all attempts together, not each single attempt.
        float retryTime = 10.0f; // 10 second timeout
        float retryStart = Time.realtimeSinceStartup;
        float timeout = Time.realtimeSinceStartup + retryTime;

        bool sendComplete;

        // The deadline is checked only before starting an attempt, so an attempt already in flight
        // at ten seconds still runs to completion. A loop that ends by timeout leaves www holding
        // the last failed request.
        while (Time.realtimeSinceStartup < timeout)
        {
            www = null;
            // A UnityWebRequest cannot be sent twice, so each attempt builds a new one with the
            // same form data and headers.
            www = UnityWebRequest.Post(Settings.serverAddress, postData);

            if (useEncryption) { www.SetRequestHeader("ivBase64", ivBase64); }

            if (wwwHeaders != null)
            {
                foreach (KeyValuePair<string, string> header in wwwHeaders)
                    www.SetRequestHeader(header.Key, header.Value);
            }
            sendComplete = false;


            StartCoroutine(SendCoroutine(www, () => { sendComplete = true; }));

            while (!sendComplete)
            {
                // showingLoad is set even when showSmallLoad is false. This still lets the delay
                // analytics fire later for calls without a visible spinner.
                if (!showingLoad && Time.realtimeSinceStartup >= showLoadTime)
                {
                    showingLoad = true;
                    if (showSmallLoad)
                        LoadingManager.Instance.ShowSmallLoad();
                }

                yield return null;
            }

            // Any transport error triggers a retry, and an error-free reply ends the loop.
            // Server-side failures inside the body are handled later by the success flag.
            if (www.error == null)
            {
                break;
            }
            else
            {
                // Waits 0.1 s of real time between attempts, so a paused time scale does not stall
                // the retries. With the ten-second budget this allows many quick attempts.
                yield return new WaitForSecondsRealtime(retryDelay);
                Debug.LogWarning("error response (retryCount " + retryCount + "  time: " + (Time.realtimeSinceStartup - retryStart).ToString("0.0") + " / " + retryTime.ToString("0.0") + "): " + www.error);
                retryCount++;
            }

        }

        if (www.error != null)
        {
            Debug.LogError("error response (no more retries): " + www.error);

            // Analytics use the payload's "cmd" field when the payload parses as a JSON object
            // with one, and fall back to the source tag otherwise.
            string cmd = source;
            var sendObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(fieldString);
            if (sendObj != null && sendObj.ContainsKey("cmd"))
                cmd = (string)sendObj["cmd"];

            AnalyticsManager.Instance.ServerCallFailure(cmd, Time.realtimeSinceStartup - startSend, www.error);

            // The popup's only action restarts the game. Execution still continues to
            // WWWResponseReceived, so callbacks also see the failed request.
            PopupManager.Instance().NewOkayPopup("Connection Issue", "There was an issue with your connection to the server.  Please ensure you are connected and try again later.", delegate { StartSceneManager.RestartGame(); } );
        }
        else
        {
            // A successful login that carries a userID discards the current session headers, which
            // lets the block below store the session ID from this login reply.
            if (wwwHeaders != null && fieldString.Contains("login") && fieldString.Contains("userID"))
            {
                wwwHeaders.Clear();
                wwwHeaders = null;
            }

            // A session ID is captured only when no headers are held, the payload is not exactly
            // {"cmd":"user.create"}, and the response carries X-LDM-SESSIONID. That ID is then
            // sent on every later request.
            if (wwwHeaders == null && fieldString != JsonConvert.SerializeObject(new { cmd = "user.create" }) && www.GetResponseHeaders() != null && www.GetResponseHeaders().ContainsKey("X-LDM-SESSIONID"))
            {
                string headerString = www.GetResponseHeader("X-LDM-SESSIONID");
                wwwHeaders = new Dictionary<string, string>();
                wwwHeaders.Add("X-LDM-SESSIONID", headerString);
            }

            // Only slow calls that passed the two-second mark reach here. The spinner is hidden
            // only if this call showed it, and the total duration is reported as a delay.
            if (showingLoad)
            {
                if (showSmallLoad)
                    LoadingManager.Instance.HideSmallLoad();

                string cmd = source;
                Dictionary<string, object> sendObj;
                sendObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(fieldString);
                if (sendObj != null && sendObj.ContainsKey("cmd"))
                    cmd = (string)sendObj["cmd"];
                AnalyticsManager.Instance.ServerCallDelay(cmd, Time.realtimeSinceStartup - startSend);
            }
        }

        // Runs after both success and final failure, so callbacks are always invoked once per
        // request.
        WWWResponseReceived(www, source, callback, processedCallback);
    }


    /// <summary>
    /// Reversibly scrambles a string character by character. The low byte is XORed with (length -
    /// i) and the high byte with i, so applying it twice gives back the input. For example, in a
    /// three-character string, 'A' (0x41) at index 0 becomes 0x41 ^ 3 = 0x42, which is 'B'.
    /// </summary>
    private static string ToggleObfuscateString(string str)
    {
        var length = str.Length;
        var chr = new char[length];
        for (var i = 0; i < chr.Length; i++)
        {
            var c = str[i];
            // Subtraction binds tighter than XOR, so this is c ^ (length - i), and the byte cast
            // keeps only the low eight bits.
            var d = (byte)(c ^ length - i);
            var e = (byte)((c >> 8) ^ i);
            chr[i] = (char)((e << 8) | d);
        }
        // The result is interned, so repeated calls with the same input share one string instance.
        return string.Intern(new string(chr));
    }

    /// <summary>
    /// Encrypts UTF-8 text with AES in CBC mode and PKCS7 padding under a new random 16-byte IV. It
    /// returns the ciphertext as Base64 and hands back the IV as Base64 through iv_base64.
    /// </summary>
    public static string BouncyCastleEncrypt(string input, out string iv_base64)
    {
        byte[] inputBuff = Encoding.UTF8.GetBytes(input);

        SecureRandom rnd = new SecureRandom();
        byte[] ivBytesBuff = new byte[16];
        // A fresh IV per call means identical payloads produce different ciphertexts. The server
        // must read the IV from the ivBase64 header to decrypt.
        rnd.NextBytes(ivBytesBuff);

        iv_base64 = System.Convert.ToBase64String(ivBytesBuff);

        string encryptKey = ToggleObfuscateString(Settings.encryptionKey);
        string encryptKeyBase64 = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(encryptKey));
        AesEngine engine = new AesEngine();
        CbcBlockCipher blockCipher = new CbcBlockCipher(engine);
        // Padding with PKCS7 lets input of any length be encrypted. For example, a 20-byte payload
        // grows to 32 bytes of ciphertext.
        PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(engine), new Pkcs7Padding());
        KeyParameter keyParam = new KeyParameter(System.Convert.FromBase64String(encryptKeyBase64));
        ParametersWithIV keyParamWithIV = new ParametersWithIV(keyParam, ivBytesBuff, 0, 16);

        cipher.Init(true, keyParamWithIV);

        // For encryption, GetOutputSize gives the exact padded length, so the buffer is filled
        // completely by ProcessBytes plus DoFinal.
        int size = cipher.GetOutputSize(inputBuff.Length);

        byte[] outputBuff = new byte[size];

        int processLen = cipher.ProcessBytes(inputBuff, outputBuff, 0);

        cipher.DoFinal(outputBuff, processLen);

        return System.Convert.ToBase64String(outputBuff);
    }

    /// <summary>
    /// Reverses BouncyCastleEncrypt. It takes Base64 ciphertext and the Base64 IV from the response
    /// header, and returns UTF-8 text. Bad padding, wrong key length or invalid Base64 throw, and
    /// the caller catches that.
    /// </summary>
    public static string BouncyCastleDecrypt(string input, string iv_base64)
    {
        string encryptKey = ToggleObfuscateString(Settings.encryptionKey);
        string encryptKeyBase64 = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(encryptKey));

        byte[] inputBuff = Encoding.UTF8.GetBytes(input);

        byte[] ivBytesBuff = System.Convert.FromBase64String(iv_base64);

        AesEngine engine = new AesEngine();
        CbcBlockCipher blockCipher = new CbcBlockCipher(engine);
        PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(engine), new Pkcs7Padding());
        KeyParameter keyParam = new KeyParameter(System.Convert.FromBase64String(encryptKeyBase64));
        ParametersWithIV keyParamWithIV = new ParametersWithIV(keyParam, ivBytesBuff, 0, 16);

        // The Base64-decoded ciphertext is what gets decrypted. inputBuff above is not passed to
        // the cipher.
        byte[] contentB = Convert.FromBase64String(input);

        cipher.Init(false, keyParamWithIV);
        // For decryption, GetOutputSize returns an upper bound that still includes the padding
        // bytes. The buffer can therefore be longer than the plaintext, with zero bytes at the
        // end.
        byte[] comparisonBytes = new byte[cipher.GetOutputSize(contentB.Length)];
        var length = cipher.ProcessBytes(contentB, comparisonBytes, 0);
        cipher.DoFinal(comparisonBytes, length);

        // Trimming '\0' removes the unused zero bytes left at the end of the oversized buffer. A
        // plaintext that itself starts or ends with NUL characters would lose them too.
        return Encoding.UTF8.GetString(comparisonBytes, 0, comparisonBytes.Length).Trim('\0');
    }

    #region Message Methods

    // Special Currency Transactions

    public void SendMSG_buyCoins(int amount, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        // Dictionary-built commands are serialized by Newtonsoft.Json, so numbers stay numbers and
        // strings are escaped. Every message carries its command name under "cmd".
        var dict = new Dictionary<string, object>() {
        { "cmd", "village.purchaseCustomCoins" },
        { "amount", amount }
        };
        string sendString = GenerateSendJson(dict);

        // The third argument is the source tag. ServerResponseHandler receives it with the reply,
        // and analytics use it when the payload has no readable cmd.
        SendHTTPMessage("json", sendString, "village", processedCallback);
    }

    public void SendMSG_buyKitsuneChips(int amount, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>() {
        { "cmd", "village.purchaseCustomQuickLootStamina" },
        { "amount", amount }
        };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "village", processedCallback);
    }

    /// <summary>
    /// The JSON key is spelled "receit" and is sent exactly as written.
    /// </summary>
    public void SendMSG_buyIAP(string productID, string receit, string transactionID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "store.buyIAP" },
        { "productID", productID },
        { "receit", receit },
        { "transactionID", transactionID }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "store", processedCallback);
    }

    public void SendMSG_battleStart(int battleID, List<int> unitIDs, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "battle.battleStart" },
        { "battleID", battleID },
        { "unitIDs", unitIDs }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "battle", processedCallback);
    }

    public void SendMSG_battleOver(ServerObjects.FriendshipObj[] friendExp, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        // The battle-over key is read from BattleInitData at send time, so it must already hold
        // the value for the battle that just ended.
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "battle.battleOver" },
        { "battleOverKey", BattleInitData.battleOverKey },
        { "friendship", friendExp }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "battle", processedCallback);
    }

    public void SendMSG_quickLoot(int battleID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "battle.quickLoot" },
        { "battleID", battleID }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "quick loot", processedCallback);
    }

    public void SendMSG_testLinkAccount(string platform, string platformUserID)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "user.linkAccount" },
        { "platform", platform },
        { "platformUserID", platformUserID }
    };

        string sendString = GenerateSendJson(dict);
        Debug.LogWarning("[SOCIAL TEST] linking string: " + sendString);
        // No callback is passed, so the caller learns the result only through
        // ServerResponseHandler's processing of the "linkAccount" source.
        SendHTTPMessage("json", sendString, "linkAccount", null);
    }

    public void SendMSG_checkLinkedAccounts(string platform, string platformID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "user.checkForlinkedAccount" },
         { "platform", platform },
        { "platformID", platformID }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "checkLinkedAccounts", processedCallback);
    }

    public void SendMSG_removeSocialLink(string platform, string platformID, int userID, string password, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "user.removeSocialLink" },
        { "platform", platform },
        { "platformID", platformID },
        { "userID", userID },
        { "password", password }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "removeSocialLink", processedCallback);
    }

    public void SendMSG_changeAccountName(string newName, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "user.changeName" },
        { "userName", newName }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "nameChange", processedCallback);
    }

    public void SendMSG_dev_addCurrency(int currencyType, int i)
    {
        // Hand-built strings splice values in directly. Integers become bare JSON numbers here,
        // but several later methods wrap them in quotes, which sends them as JSON strings.
        string sendString = "{\"cmd\":\"dev.addCurrency\",\"currencyType\":" + currencyType + ",\"amount\":" + i + "}";
        SendHTTPMessage("json", sendString, "devtool");
    }

    public void SendMSG_dev_emptyCurrency(int currencyType)
    {
        string sendString = "{\"cmd\":\"dev.emptyCurrency\",\"currencyType\":" + currencyType + "}";
        SendHTTPMessage("json", sendString, "devtool");
    }

    public void SendMSG_dev_addTrophies(int t)
    {
        string sendString = "{\"cmd\":\"dev.addTrophies\",\"trophies\":" + t + "}";
        SendHTTPMessage("json", sendString, "devtool");
    }

    public void SendMSG_storeBuyDailyHero(int classID, int q, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "store.buyDailyHero" },
        { "classID", classID },
        { "q", q }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "buyDailyHero", processedCallback);
    }

    public void SendMSG_devGetTime()
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "village.devGetTime" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "devGetTime", null);
    }

    public void SendMSG_getDailyHeroes(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "store.getDailyHeros" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "getDailyHeros", processedCallback);
    }

    public void SendMSG_doResetableAction(ResetTimerManager.ResetType resetActionType, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "village.doResetableAction" },
        { "resetActionType", (int)resetActionType },
        { "keyUsed", 0 }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "resetableAction", processedCallback);

    }

    public void SendMSG_getDailyReward(Action<ServerObjects.ServerObj_Response> processedCallback = null, bool devAddDay = false)
    {
        var dict = new Dictionary<string, object>()
        {
            { "cmd", "village.getDailyRewardTest" }
        };

        string sendString = GenerateSendJson(dict);
        SendHTTPMessage("json", sendString, "getDailyReward", processedCallback);

    }
    public void SendMSG_getResetableActionTimes(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "village.getResetableTimers" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "getResetTimers", processedCallback);

    }

    // DESING TOOLS
    public void SendMSG_addItem(int itemID, int q, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        // itemID goes out as a number while quantity is quoted, so the server receives quantity as
        // a string.
        string sendString = "{\"cmd\":\"dev.addItem\",\"itemID\":" + itemID + ",\"quantity\":\"" + q + "\"}";
        SendHTTPMessage("json", sendString, "devtool", processedCallback);
    }

    /// <summary>
    /// Serialized as {"itemID":n,"quantity":n} entries inside the "items" array of dev.addItems.
    /// </summary>
    public class AddItemObj
    {
        public int itemID;
        public int quantity;
        public AddItemObj(int iID, int q)
        {
            itemID = iID;
            quantity = q;
        }
    }

    public void SendMSG_addItems(List<AddItemObj> additems, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var x = JsonConvert.SerializeObject(additems);

        string sendString = "{\"cmd\":\"dev.addItems\",\"items\":" + x + "}";
        SendHTTPMessage("json", sendString, "devtool", processedCallback);
    }

    public void SendMSG_villageCraft(int craftingID, string source, int unitID = -10, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        // craftingID is sent as a string. The unitID field is added only for positive IDs, so the
        // default of -10, or any value of zero or below, omits it.
        string sendString = "{\"cmd\":\"village.craft\",\"craftingID\":\"" + craftingID + "\"}";
        if (unitID > 0)
            sendString = "{\"cmd\":\"village.craft\",\"craftingID\":\"" + craftingID + "\",\"unitID\":\"" + unitID + "\"}";

        SendHTTPMessage("json", sendString, source, processedCallback);
    }

    public void SendMSG_sellUnit(int unitID)
    {
        string sendString = "{\"cmd\":\"village.sellUnit\",\"unitID\":\"" + unitID + "\"}";
        SendHTTPMessage("json", sendString, "sellUnit");
    }

    public void SendMSG_rankupUnit(int unitID)
    {
        string sendString = "{\"cmd\":\"village.rankUpUnit\",\"unitID\":" + unitID + "}";
        // Passes false for showSmallLoad, so a slow rank-up never shows the loading indicator.
        SendHTTPMessage("json", sendString, "rankUpUnit", null, false);
    }

    public void SendMSG_addKey(int keyID, bool showSmallLoad = true)
    {
        string sendString = "{\"cmd\":\"dev.addKey\",\"keyID\":" + keyID + "}";
        SendHTTPMessage("json", sendString, "devtool", null, showSmallLoad);
    }
    public void SendMSG_addKeys(int[] keyIDs, bool showSmallLoad = true)
    {
        // The key IDs are serialized as a plain JSON array, for example [11,12] for two keys.
        var x = JsonConvert.SerializeObject(keyIDs);

        string sendString = "{\"cmd\":\"dev.addKeys\",\"keys\":" + x + "}";
        Debug.LogWarning(" > sending " + sendString);
        SendHTTPMessage("json", sendString, "devtool", null, showSmallLoad);
    }

    public void SendMSG_upgradeItemSlot(int unitID, int slotID)
    {
        // Both IDs are quoted, so the server receives them as strings.
        string sendString = "{\"cmd\":\"village.upgradeItemSlot\",\"unitID\":\"" + unitID + "\",\"slotID\":\"" + slotID + "\"}";
        SendHTTPMessage("json", sendString, "upgradeItemSlot");
    }

    public void SendMSG_villageConsumeUnitEXPItem(int unitID, int itemID, Action<ServerObjects.ServerObj_Response> callback)
    {
        string sendString = "{\"cmd\":\"village.consumeUnitEXPItem\",\"unitID\":\"" + unitID + "\",\"itemID\":\"" + itemID + "\"}";
        SendHTTPMessage("json", sendString, "consumeUnitEXPItem", callback);
    }

    public void SendMSG_villagePurchaseMaxStamina(int stamType, int amount, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        String sendString = "{\"cmd\":\"village.purchaseMaxStamina\"}";

        SendHTTPMessage("json", sendString, "shop", processedCallback);
    }

    public void SendMSG_devRefillStamina(int stamType, int amount)
    {
        string sendString = "{\"cmd\":\"dev.refillStamina\",\"stamType\":" + stamType + ",\"amount\":" + amount + "}";
        SendHTTPMessage("json", sendString, "devtool");
    }

    public void SendMSG_villageSellPet(int petID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "village.sellPet" },
        { "petID", petID }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "sellPet", processedCallback);
    }

    public void SendMSG_villageEquipPet(int petID, int unitID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        string sendString = "{\"cmd\":\"village.equipPet\",\"petID\":\"" + petID + "\",\"unitID\":\"" + unitID + "\"}";

        SendHTTPMessage("json", sendString, "equipPet", processedCallback);
    }

    public void SendMSG_villageUnequipPet(int petID, int unitID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        string sendString = "{\"cmd\":\"village.unequipPet\",\"petID\":\"" + petID + "\",\"unitID\":\"" + unitID + "\"}";


        SendHTTPMessage("json", sendString, "unequipPet", processedCallback);
    }

    public void SendMSG_villageUpgradePet(int petID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        string sendString = "{\"cmd\":\"village.upgradePet\",\"petID\":\"" + petID + "\"}";

        SendHTTPMessage("json", sendString, "upgradePet", processedCallback);
    }

    public void SendMSG_pvpClaimWinStreakReward(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        string sendString = "{\"cmd\":\"pvp.claimWinStreakReward\"}";

        SendHTTPMessage("json", sendString, "pvpClaimReward", processedCallback);
    }

    public void SendMSG_pvpGetOpponents(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        string sendString = "{\"cmd\":\"pvp.getOpponents\"}";

        SendHTTPMessage("json", sendString, "getOpponents", processedCallback);
    }

    public void SendMSG_pvpRefreshOpponents(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        string sendString = "{\"cmd\":\"pvp.refreshOpponents\"}";

        SendHTTPMessage("json", sendString, "refreshOpponents", processedCallback);
    }

    public void SendMSG_pvpDoRaidMatchMaking()
    {
        string sendString = "{\"cmd\":\"pvp.doRaidMatchMaking\"}";

        SendHTTPMessage("json", sendString, "doRaidMatchMaking");
    }

    public void SendMSG_pvpStartMatch(int oppID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        string sendString = "{\"cmd\":\"pvp.startMatch\",\"oppID\":\"" + oppID + "\"}";

        SendHTTPMessage("json", sendString, "startMatch", processedCallback);
    }

    /// <summary>
    /// Reports a finished PVP match. It clears the cached match, may grant a win key through a
    /// separate request, and then sends the match result.
    /// </summary>
    public void SendMSG_pvpEndMatch(int pvpID, int oppID, bool win, List<object> heroData, List<object> enemyData, int[] giveItems = null, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        // The win flag is sent as the integer 1 or 0 rather than a JSON boolean.
        int x = win ? 1 : 0;

        var dict = new Dictionary<string, object>()
    {
        { "cmd", "pvp.matchOver" },
        { "pvpID", pvpID },
        { "oppID", oppID },
        { "win", x },
        { "items", giveItems },
        { "heroData", heroData.ToArray() },
        { "enemyData", enemyData.ToArray() }
    };

        string sendString = GenerateSendJson(dict);

        // The cached match is cleared before the result is sent, so it is gone even if the
        // matchOver request later fails.
        PVPManager.Instance.CachedPVPMatch_Clear();

        // Each win grants the lowest of keys 11, 12 and 13 that the user does not yet hold. A user
        // with all three gets none. The key request is started before the matchOver request.
        if (win)
        {
            // keys are earned higher the more wins you gest
            if (!BlitzHelper.currentUser.keys.ContainsKey(11))
                SendMSG_addKey(11, true);
            else if (!BlitzHelper.currentUser.keys.ContainsKey(12))
                SendMSG_addKey(12, true);
            else if (!BlitzHelper.currentUser.keys.ContainsKey(13))
                SendMSG_addKey(13, true);
        }

        SendHTTPMessage("json", sendString, "pvp", processedCallback);
    }

    public void SendMSG_pvpGetLogs(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "pvp.getPVPLogs" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "pvpLogs", processedCallback);
    }

    public void SendMSG_pvpSetPVPDefender(int[] defenders, int[] defenderPower)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "pvp.setPVPDefender" },
        { "defenders", defenders },
        { "defenderPower", defenderPower }
    };

        string sendString = GenerateSendJson(dict);

        // No callback is passed, so any result is only seen by ServerResponseHandler under the
        // "pvp" source.
        SendHTTPMessage("json", sendString, "pvp");
    }

    public void SendMSG_devSimulateTournamentCompetition(int weekID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "pvp.devSimulateCompetition" },
        { "weekID", weekID }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "devtool", processedCallback);
    }

    public void SendMSG_devGenerateTournament(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "pvp.generateTournaments" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "pvp", processedCallback);
    }

    public void SendMSG_devGetUnclaimedRewards(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        Debug.LogWarning("TEMP SERVER CALL! to be moved to server later");

        var dict = new Dictionary<string, object>()
    {
        { "cmd", "pvp.GetUnclaimedPvpRewards" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "pvp", processedCallback);
    }

    public void SendMSG_GetMail(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "mail.getMail" }
    };

        string sendString = GenerateSendJson(dict);

        // Mail requests pass false for showSmallLoad, so they never show the loading indicator.
        SendHTTPMessage("json", sendString, "getmail", processedCallback, false);
    }

    public void SendMSG_setMailRead(int userMailID, int mailID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "mail.setMailRead" },
        { "userMailID", userMailID.ToString() },
        { "mailID", mailID.ToString() }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "setMailRead", processedCallback, false);
    }

    public void SendMSG_getCurrentPVPTournament(Action<ServerObjects.ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "pvp.getCurrentTournament" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "getPVPTourny", processedCallback, showSmallLoad);
    }

    public void SendMSG_getWorldPVPRankings(int minRank, int maxRank, Action<ServerObjects.ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "pvp.getWorldPVPRankings" },
        { "minRank", minRank },
        { "maxRank", maxRank }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "getWorldPVPRankings", processedCallback, showSmallLoad);
    }

    public void SendMSG_giveUserExp(long amount)
    {
        string sendString = "{\"cmd\":\"village.giveUserExp\",\"amount\":\"" + amount + "\"}";

        SendHTTPMessage("json", sendString, "giveUserExp");
    }
    public void SendMSG_DEV_resetCache()
    {
        string sendString = "{\"cmd\":\"dev.resetCache\"}";
        SendHTTPMessage("json", sendString, "devtool");
    }

    /// <summary>
    /// Builds the JSON by hand. String values are wrapped in double quotes without escaping, and
    /// other values are inserted through their ToString text.
    /// </summary>
    public void SendMSG_qualifier(string qualifier, System.Object value)
    {
        if (value is string)
        {
            // For example, the string abc becomes "abc", giving
            // {"cmd":"user.customerqualifier","qualifier":"...","value":"abc"}.
            value = "\"" + value + "\"";
        }

        string sendString = "{\"cmd\":\"user.customerqualifier\",\"qualifier\":\"" + qualifier + "\",\"value\":" + value + "}";

        SendHTTPMessage("json", sendString, "newuser");
    }

    public void SendMSG_claimQuestReward(int userQuestDailyID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "quest.claimRewards" },
        { "userQuestDailyID", userQuestDailyID }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "quest", processedCallback);
    }

    public void SendMSG_getDailyQuests(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "quest.getDailyQuests" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "quest", processedCallback, false);
    }

    public void SendMSG_devForceGetDailyQuests(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        string sendString = "{\"cmd\":\"dev.forceGetDailyQuests\"}";
        SendHTTPMessage("json", sendString, "devtool", processedCallback);
    }

    /// <summary>
    /// Serialized as {"userQuestDailyID":n,"progress":f} entries in the "quests" array of
    /// quest.setProgress.
    /// </summary>
    public class QuestProgressObj
    {
        public int userQuestDailyID;
        public float progress;
        public QuestProgressObj(int userQuestDailyID, float progress)
        {
            this.userQuestDailyID = userQuestDailyID;
            this.progress = progress;
        }
    }

    public void SendMSG_setDailyQuestProgress(QuestProgressObj[] questProgress, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "quest.setProgress" },
        { "quests", questProgress }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "quest", processedCallback);
    }

    public void SendMSG_feedback(string message, string platform, string model, string os, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "village.feedback" },
        { "platform", platform },
        { "model", model },
        { "os", os },
        { "message", message }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "support", processedCallback);
    }

    public void SendMSG_villageSummon(string summonKeyID, int q, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "village.summon" },
        { "summonKeyID", summonKeyID },
        { "q", q }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "summon", processedCallback);
    }

    public void SendMSG_pvpGetBrawl(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "pvp.getBrawl" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "getBrawl", processedCallback);
    }

    public void SendMSG_villageGetTime(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "village.getTime" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "getTime", processedCallback, false);
    }

    public void SendMSG_getSideQuests(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "quest.getSideQuests" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "sideQuestGet", processedCallback, false);
    }

    public void SendMSG_acceptSideQuest(int userSideQuestID, int[] unitIDs, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "quest.acceptSideQuest" },
        { "userSideQuestID", userSideQuestID },
        { "unitIDs", unitIDs }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "sideQuestAccept", processedCallback, false);
    }

    public void SendMSG_claimSideQuest(Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "quest.claimSideQuest" }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "sideQuestClaim", processedCallback, false);
    }

    public void SendMSG_eventCollectChallengeEventBattleRewards(string challengeBattleID, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        var dict = new Dictionary<string, object>()
    {
        { "cmd", "event.collectChallengeEventBattleRewards" },
        { "challengeBattleID", challengeBattleID }
    };

        string sendString = GenerateSendJson(dict);

        SendHTTPMessage("json", sendString, "challengeEvent", processedCallback);
    }
    #endregion

    /// <summary>
    /// Shared serializer for the dictionary-built commands. It uses the default Newtonsoft
    /// settings, so BoolConverter is not applied to outgoing payloads.
    /// </summary>
    string GenerateSendJson(Dictionary<string, object> keyVals)
    {
        return JsonConvert.SerializeObject(keyVals);
    }

    /// <summary>
    /// Decrypts the body when the response carries an IV, then parses it into ServerObj_Response.
    /// It reports parse failures and unsuccessful replies to both callbacks, and forwards
    /// successful replies to m_serverResponder.
    /// </summary>
    void WWWResponseReceived(UnityWebRequest www, string source, Action<string> callback = null, Action<ServerObjects.ServerObj_Response> processedCallback = null)
    {
        // Resets callTimer on every response, including ones that then fail to parse.
        callTimer = -1;

        // The body is read even after a transport failure. It may then be empty, and parsing below
        // fails into the error path.
        string downloadText = DownloadHandlerBuffer.GetContent(www);

        if (!string.IsNullOrEmpty(downloadText))
        {
            // Only responses that carry an ivBase64 header are decrypted. Without it, the body is
            // treated as plain JSON.
            string ivBase64 = www.GetResponseHeader("ivBase64");
            if (ivBase64 != null)
            {
                try
                {
                    downloadText = BouncyCastleDecrypt(downloadText, ivBase64);
                }
                catch (Exception ex)
                {
                    Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> could not decrypt: " + downloadText + "\nerror: " + ex);
                    // A failed decrypt sets the text to null, so the parse below throws and both
                    // callbacks receive null.
                    downloadText = null;
                }
            }

            if (downloadText != null)
                downloadText = downloadText.Replace("[]", "null");

        }

        var settings = new JsonSerializerSettings();
        // BoolConverter lets server fields sent as 1/0 or "true" fill bool members of the
        // response.
        settings.Converters.Add(new BoolConverter());
        settings.NullValueHandling = NullValueHandling.Ignore;

        ServerObjects.ServerObj_Response response = null;
        try
        {
            // A null body throws here, and a body that parses to null throws on the rawJson
            // assignment. Either way the catch path runs.
            response = JsonConvert.DeserializeObject<ServerObjects.ServerObj_Response>(downloadText, settings);
            // The original JSON text is kept on the response so handlers can read fields that the
            // typed object does not model.
            response.rawJson = downloadText;
        }
        catch (Exception ex)
        {
            Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> could not parse: " + downloadText + "\nerror: " + ex);

            // On parse failure both callbacks receive null and no popup is shown.
            if (callback != null)
                callback(null);

            if (processedCallback != null)
                processedCallback(null);

            return;
        }

        // A parsed response is treated as a failure unless its success flag is true.
        if (response != null && response.success)
            Debug.Log("<color=green>[SERVER MANAGER]<-- </color> response: " + downloadText + " err: " + www.error);
        else
        {
            // An unsuccessful reply gives the raw callback null and the processed callback the
            // parsed response, so callers can inspect the server's error. The disconnect popup
            // then restarts the game when dismissed.
            Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> response: " + downloadText + " err: " + www.error);

            if (callback != null)
                callback(null);

            if (processedCallback != null)
                processedCallback(response);

            PopupManager.Instance().NewOkayPopup("Disconnected", "You have been disconnected by the game server.  Press okay to reconnect.", delegate { StartSceneManager.RestartGame(); });

            return;
        }

        // Only successful responses reach the handler, which gets the source tag to choose how to
        // apply the result.
        m_serverResponder.ProcessWWWResponse(source, downloadText, response, callback, processedCallback);
    }

    /// <summary>
    /// Maps bool values to and from the integer form that the server uses.
    /// </summary>
    public class BoolConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes true as 1 and false as 0.
            writer.WriteValue((bool)value ? 1 : 0);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Reads 1 or a case-insensitive "true" as true. Every other value, including 0 and
            // "false", becomes false.
            return (reader.Value.ToString() == "1" || reader.Value.ToString().ToLower() == "true");
        }

        public override bool CanConvert(Type objectType)
        {
            // Applies only to exact bool members. Nullable bool fields are not matched by this
            // check.
            return objectType == typeof(bool);
        }
    }
}
