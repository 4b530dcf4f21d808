/*
 * Sends game server calls one at a time through a singleton component that is created on demand.
 * Each post wraps the call in a PostObject, queues it and starts the queue if nothing is running.
 * A coroutine turns the current entry into an encrypted, form-encoded HTTP request and waits for
 * the asynchronous response while a thread-pool wait enforces the timeout. It then maps any
 * failure to an HttpStatus, decrypts the body and calls the callback. After each request the queue
 * moves on, and once it is empty the component destroys itself, so the next post creates a new
 * one. The second part wraps each server function: it builds the parameter dictionary and parses
 * the JSON reply for its caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Text;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

public partial class RalvarenWebRequest : MonoBehaviour
{
    // The game server's address: the GAME_SERVER_URL setting, else the server's own.
    public static string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "https://pf.gameservice.example";
    /// <summary>
    /// Passed both to AESEncrypt256 for the request and to AESDecrypt256 for the response.
    /// </summary>
    private const int ivSize = 32;
    /// <summary>
    /// Sent as the serviceName form field of every request.
    /// </summary>
    public const string serviceName = "catris";
    /// <summary>
    /// Used by _GetRequest to encrypt request data and by _getResponse to decrypt response bodies.
    /// </summary>
    public const string ralvarenKey = "YOUR_CRYPT_KEY";
    
    /// <summary>
    /// In seconds; it is multiplied by 1000 for the thread-pool wait that aborts a slow request.
    /// </summary>
    public const int TIMEOUT = 40;

    public const string TAG = "AsyncWebRequest";
    private static RalvarenWebRequest m_instance; 
    /// <summary>
    /// Instance calls _init after AddComponent has already run Awake, which calls _init too; this
    /// flag makes the second call do nothing.
    /// </summary>
    private bool m_isInit = false;

    // RequestQueue related
    private Queue<PostObject> m_downloadQueue;
    /// <summary>
    /// The request whose coroutine is running, set by doRequest when it dequeues.
    /// </summary>
    private PostObject m_currentQueue;
    private bool m_isLoading;

    /// <summary>
    /// The values from 200 to 500 are HTTP codes; their numbers are searched for as text in the
    /// error message. Unknown and Timeout are local values, and Timeout is matched by its name
    /// rather than its number.
    /// </summary>
    public enum HttpStatus
    {
        Ok = 200,
        BadRequest = 400,
        Forbidden = 403,
        NotFound = 404,
        ServerException = 500,
        Unknown = 9999,
        Timeout = 10000,
    }

    public static RalvarenWebRequest Instance
    {
        get
        {
            // A destroyed component compares as false here, so after doRequest destroys the object
            // a fresh one is built with a new queue.
            if (!m_instance)
            {
                m_instance = new GameObject(TAG).AddComponent<RalvarenWebRequest>();
                DontDestroyOnLoad(m_instance);
                m_instance._init();
            }

            return m_instance;
        }
    }

    /// <summary>
    /// The member name, through ToString, is sent as the function form field, so renaming a member
    /// changes what is sent.
    /// </summary>
    public enum FunctionName
    {
        cryptTest,
        getMailList,
        confirmMail,
        deleteMail,
        inputGooglePayLoad,
        confirmCoupon,
        userDataBackup,
        userDataRestore,
        getCurrentTime,
        verifyiOSPurchase,
    }

    /// <summary>
    /// If a request is already running, doRequest returns at once and this entry waits until the
    /// running request's finally calls doRequest again.
    /// </summary>
    public static void post(FunctionName funcName, Dictionary<string, object> param, CallbackString callback)
    {
        Instance.Enqueue(new PostObject(funcName.ToString(), param, "POST", callback));
        Instance.doRequest();
    }
    /// <summary>
    /// data is the decrypted response body when status is Ok, and the empty string for every other
    /// status.
    /// </summary>
    public delegate void CallbackString(HttpStatus status, string data);

    protected class PostObject
    {
        public PostObject(string funcName, Dictionary<string, object> param, string method, CallbackString callback)
        {
            this.funcName = funcName;
            jsonData = new JSONObject(param);
            this.method = method;
            this.callback = callback;
            this.createTime = DateTime.Now;
            this.loadTime = 0;
        }

        public string funcName { get; private set; }

        public string method { get; private set; }

        public JSONObject jsonData { get; private set; }

        public CallbackString callback { get; private set; }

        /// <summary>
        /// Milliseconds since DateTime's zero point, stamped when the coroutine starts; it stays 0
        /// while the entry waits in the queue.
        /// </summary>
        public long loadTime;

        public System.DateTime createTime;
    }

    /// 인증서 체크 
    protected X509Certificate2 _GetCert()
    {
        // When the resource is missing this returns null, and _GetRequest then sends the request
        // without a client certificate.
        TextAsset cert = Resources.Load<TextAsset>("cert/pf_synorio_com");

        if (cert == null)
        {
            return null;
        }

        X509Certificate2 x509Cert = new X509Certificate2(cert.bytes);

        return x509Cert;
    }

    /// <summary>
    /// Builds the body as serviceName, function, data and length, for example
    /// "serviceName=catris&amp;function=getMailList&amp;data=&lt;cipher&gt;&amp;length=17". Writing
    /// the body here can throw on connection failure; _getResponse catches that and reports
    /// Unknown.
    /// </summary>
    protected virtual HttpWebRequest _GetRequest(PostObject postObj)
    {
        HttpWebRequest httpRequest = (HttpWebRequest)HttpWebRequest.Create(url);

        httpRequest.Method = postObj.method;
        httpRequest.ContentType = "application/x-www-form-urlencoded";

        X509Certificate2 cert = _GetCert();
        if(cert != null)
        {
            httpRequest.ClientCertificates.Add(cert);
        }

        byte[] data;

        string source = postObj.jsonData.ToString();

        string cryptData = MadUtil.MadCrypt.AESEncrypt256(source, RalvarenWebRequest.ralvarenKey, RalvarenWebRequest.ivSize);

        string param1 = "serviceName=" + RalvarenWebRequest.serviceName;
        string param2 = "&function=" + postObj.funcName;
        string param3 = "&data=" + cryptData;
        // length is the character count of the plaintext JSON, not the byte count of the encrypted
        // data.
        string param4 = "&length=" + source.Length;
        string param = param1 + param2 + param3 + param4;

        data = Encoding.UTF8.GetBytes(param);

        // HttpWebRequest needs ContentLength set before GetRequestStream is called.
        httpRequest.ContentLength = data.Length;

        using (Stream requestStream = httpRequest.GetRequestStream())
        {
            requestStream.Write(data, 0, data.Length);
        }

        return httpRequest;
    }

    private void Enqueue(PostObject httpQueue)
    {
        m_downloadQueue.Enqueue(httpQueue);
    }

    /// <summary>
    /// Switching this shows or hides the loading indicator under the key "HttpManager", once for
    /// each request.
    /// </summary>
    private bool isLoading
    {
        get { return m_isLoading; }
        set
        {
            if (value)
                Loading.Enable("HttpManager");
            else
                Loading.Disable("HttpManager");

            this.m_isLoading = value;
        }
    }

    /// <summary>
    /// This is called by post and by the coroutine's finally. If a request is running it does
    /// nothing, if entries are waiting it starts the next one, and if the queue is empty it
    /// destroys the component.
    /// </summary>
    private void doRequest()
    {
        // 중복 방지 처리때문에 lock 걸어줌 
        lock (this)
        {
            if (isLoading)
                return;

            if (m_downloadQueue.Count > 0)
            {
                m_currentQueue = m_downloadQueue.Dequeue();
                StartCoroutine(_getResponse(m_currentQueue));
            }
            else
            {
                // The queue is empty here, so nothing is lost. Clearing m_instance makes the next
                // Instance call build a new object.
                Destroy(this.gameObject);
                m_instance = null;
            }
        }
    }

    private IEnumerator _getResponse(PostObject queue)
    {
        // loadTime is set before any network work starts.
        queue.loadTime = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        isLoading = true;
        HttpStatus status = HttpStatus.Ok;
        WebRequest webRequest = null;
        RequestState requestState = null;
        IAsyncResult asyncResult = null;

        try
        {
            // Any exception while building, writing or starting the request sets Unknown, which
            // skips the wait below and sends an empty result to the callback.
            webRequest = _GetRequest(queue);
            requestState = new RequestState();
            requestState.webRequest = webRequest;
            asyncResult = webRequest.BeginGetResponse(new AsyncCallback(RespCallback), requestState);

            // A one-shot wait on the async handle. If the handle is not signalled within 40000 ms,
            // ScanTimeoutCallback aborts the request.
            requestState.waitHandle = ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, ScanTimeoutCallback, requestState, TIMEOUT * 1000, true);
        }
        catch (WebException e)
        {
            Debug.Log("[WebAsync] Error message while getting response from request '" + queue.funcName + "': " + e.Message);            
            status = HttpStatus.Unknown;
        }
        catch (Exception e)
        {
            Debug.Log("[WebAsync] Error message while getting response from request '" + queue.funcName + "': " + e.Message);            
            status = HttpStatus.Unknown;
        }

        if (status == HttpStatus.Ok)
        {
            // Polls once per frame until the response arrives or the abort ends the async call.
            while (!asyncResult.IsCompleted)
            {
                yield return null;
            }
        }

        if (status == HttpStatus.Ok && requestState != null)
        {
            // errorMessage is set only by RespCallback on a WebException or by the timeout. The
            // checks run in order and the first substring found wins; for example, a message
            // containing "(404)" maps to NotFound.
            if (requestState.errorMessage != null)
            {
                if (requestState.errorMessage.Contains(((int)HttpStatus.NotFound).ToString()))
                {
                    status = HttpStatus.NotFound;
                }
                else if (requestState.errorMessage.Contains(((int)HttpStatus.BadRequest).ToString()))
                {
                    status = HttpStatus.BadRequest;
                }
                else if (requestState.errorMessage.Contains(((int)HttpStatus.Forbidden).ToString()))
                {
                    status = HttpStatus.Forbidden;
                }
                else if (requestState.errorMessage.Contains(((int)HttpStatus.ServerException).ToString()))
                {
                    status = HttpStatus.ServerException;
                }
                else if (requestState.errorMessage.Contains(HttpStatus.Timeout.ToString()))
                {
                    // Matched by the text "Timeout" that ScanTimeoutCallback writes.
                    status = HttpStatus.Timeout;
                }
                else
                {
                    status = HttpStatus.Unknown;
                }
            }
        }


        try
        {
            // The failure path gives the callback an empty string instead of a body.
            if (status != HttpStatus.Ok)
            {
                if (queue.callback != null)
                    queue.callback(status, string.Empty);
            }
            else
            {
                string data = string.Empty;
                WebResponse response = null;

                try
                {
                    
                    ////////////////////////////////////////////
                    // Response from server
                    response = webRequest.GetResponse();
                    
                    // Get the stream associated with the response.
                    Stream receiveStream = response.GetResponseStream();
                   
                    // Pipes the stream to a higher level stream reader with the required encoding format. 
                    StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8);

                    // The body is read as UTF-8 and decrypted with the same key and ivSize used
                    // for the request.
                    data = MadUtil.MadCrypt.AESDecrypt256(readStream.ReadToEnd(), ralvarenKey, ivSize);

                    readStream.Close();
                    receiveStream.Close();
                    response.Close();
                }
                catch
                {
                    // Any exception while reading or decrypting the body is reported as Unknown
                    // with an empty string, and the response is closed.
                    if (response != null)
                        response.Close();
                    status = HttpStatus.Unknown;
                    data = string.Empty;
                }

                // Called once, outside the try: an exception of the callback is its own.
                if (queue.callback != null)
                {
                    queue.callback(status, data);
                }
            }
        }
        finally
        {
            // This is the only place that moves the queue forward after the first request. It
            // must run on every path, even when a callback throws, or later posts wait forever.
            isLoading = false;
            doRequest();
        }
    }

    /// <summary>
    /// Creates the queue and installs the certificate check on ServicePointManager. That setting is
    /// process-wide, so it applies to every HttpWebRequest and is installed again whenever a new
    /// component is created.
    /// </summary>
    private void _init()
    {
        if (!m_isInit)
		{
            m_isInit = true;

            m_downloadQueue = new Queue<PostObject>();
            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;
        }
    }

    /// <summary>
    /// This runs inside AddComponent in Instance, before Instance makes its own _init call.
    /// </summary>
    void Awake()
    {
        _init();
    }

    public static void log(string prefix, string type, string log)
    {
    }

    // 데이터 요청 끝 
    public class RequestState
    {
        /// <summary>
        /// Shared by the coroutine with RespCallback and ScanTimeoutCallback, which run on
        /// thread-pool threads. waitHandle is assigned only after the wait has been registered.
        /// </summary>
        public WebRequest webRequest = null;
        public WebResponse webResponse = null;
        public string errorMessage = null;
        public RegisteredWaitHandle waitHandle = null;

        public RequestState()
        {
            webRequest = null;
            webResponse = null;
            errorMessage = null;
        }
    }

    // response에 대한 콜백 
    private void RespCallback(IAsyncResult asyncResult)
    {
        // This runs when the async response completes, whether the response arrived or the request
        // was aborted. On success it stores the response; on a WebException it records the
        // message.
        RequestState state = (RequestState)asyncResult.AsyncState;
        WebRequest webRequest = state.webRequest;

        try
        {
            state.webResponse = webRequest.EndGetResponse(asyncResult);
        }
        catch (WebException httpe)
        {
            // A timeout's message, written before the abort that ends up here, is kept.
            if (state.errorMessage == null)
                state.errorMessage = httpe.Message;
        }
    }

    /// <summary>
    /// timedOut is true when 40 seconds passed without completion. Otherwise the request finished
    /// in time and only the registration is released.
    /// </summary>
    private void ScanTimeoutCallback(object state, bool timedOut)
    {
        if (timedOut)
        {
            RequestState rs = state as RequestState;
            if (rs != null)
            {
                // Aborting completes the pending async result, which lets the coroutine's wait
                // loop exit; the message is written first, so the loop finds it.
                rs.errorMessage = HttpStatus.Timeout.ToString();
                rs.webRequest.Abort();
            }
        }
        else
        {
            // Null when the request completed before the registration returned.
            RegisteredWaitHandle rwh = ((RequestState)state).waitHandle;
            if (rwh != null)
            {
                rwh.Unregister(null);
            }
        }
    }

    /// <summary>
    /// Rejects a name mismatch or a missing certificate outright. For other policy errors, each
    /// chain status other than RevocationStatusUnknown rebuilds the chain with online revocation
    /// over the entire chain and a one-minute retrieval timeout, and a failed build rejects the
    /// certificate. When there are no errors the certificate is accepted.
    /// </summary>
    public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        bool isOk = true;
        if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None)
        {
            return false;
        }
        // If there are errors in the certificate chain, look at each error to determine the cause.
        if (sslPolicyErrors != SslPolicyErrors.None)
        {
            for (int i = 0; i < chain.ChainStatus.Length; i++)
            {
                if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
                {
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                    bool chainIsValid = chain.Build((X509Certificate2)certificate);
                    if (!chainIsValid)
                    {
                        isOk = false;
                    }
                }
            }
        }

        return isOk;
    }
}

//서버 통신 담당
public partial class RalvarenWebRequest
{
    /// <summary>
    /// Filled by GetMailList; ConfirmMail and DeleteMail remove entries from it.
    /// </summary>
    public static List<TBMessage> messageList = new List<TBMessage>();
    /// <summary>
    /// Sends a fixed test parameter and logs whatever body comes back.
    /// </summary>
    public static void CryptTest()
    {
        FunctionName func = FunctionName.cryptTest;
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("Test", "Test");

        post(func, param, (HttpStatus status, string result) =>
        {
            Debug.Log("result : " + result);
        });
    }

    //현재 시간을 구한다
    public static void GetCurrentTime(System.Action<bool, DateTime> callback = null)
    {
        post(FunctionName.getCurrentTime, new Dictionary<string, object>(), (HttpStatus status, string result) =>
        {
            // On any failure the callback gets false together with this 1970-01-01 value.
            DateTime t = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            if (status == HttpStatus.Ok)
            {
                JSONObject json = new JSONObject(result);

                // currentTime is in milliseconds and integer division drops the remainder; for
                // example, 1000500 becomes 1000 seconds before Timef.ToDateTime and the nine-hour
                // shift.
                long ms = json.GetLong("currentTime");
                //UTC time
                t = Timef.ToDateTime(ms / 1000).AddHours(9);
            }
            if (callback != null)
                callback(status == HttpStatus.Ok, t);
        });
    }

    public static void GetMailList(System.Action<bool> callback = null)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("userId", TBVariable.userId);

        post(FunctionName.getMailList, param, (HttpStatus status, string result) =>
        {
            if (status == HttpStatus.Ok)
            {
                // The list is replaced only on Ok, so after a failed call the previous contents
                // stay.
                messageList.Clear();
                JSONObject json = new JSONObject(result);
                List<JSONObject> lst = json.GetJSONList("result");
                for (int i = 0; i < lst.Count; ++i)
                {
                    messageList.Add(new TBMessage(lst[i]));
                }
            }
            if (callback != null)
                callback(status == HttpStatus.Ok);
        });
    }

    public static void ConfirmMail(string mailId, System.Action<bool> callback = null)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("mailId", mailId);

        post(FunctionName.confirmMail, param, (HttpStatus status, string result) =>
        {
            bool success = false;
            if (status == HttpStatus.Ok)
            {
                //return bool
                JSONObject json = new JSONObject(result);
                success = json.GetBoolean("success");
                // The local entry is removed whenever the status is Ok, even if success is false.
                messageList.Remove(messageList.Find(t => t.mailId == mailId));
            }
            if (callback != null)
                callback(success);
        });
    }

    public static void DeleteMail(string mailId, System.Action<bool> callback = null)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("mailId", mailId);

        post(FunctionName.deleteMail, param, (HttpStatus status, string result) =>
        {
            bool success = false;
            if (status == HttpStatus.Ok)
            {
                //return bool
                JSONObject json = new JSONObject(result);
                success = json.GetBoolean("success");
                // As in ConfirmMail, removal depends only on an Ok status, not on success.
                messageList.Remove(messageList.Find(t => t.mailId == mailId));
            }
            if (callback != null)
                callback(success);
        });
    }
    //쿠폰인증
    public static void ConfirmCoupon(string coupon, System.Action<bool, int, TBRewardItem> callback = null)
    {
        // This overload also returns the reward item. item stays null unless the status is Ok.
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("coupon", coupon);
        param.Add("userId", TBVariable.userId);

        post(FunctionName.confirmCoupon, param, (HttpStatus status, string result) =>
        {
            bool success = false;
            int detail = 0;
            TBRewardItem item = null;
            if (status == HttpStatus.Ok)
            {
                //return
                //success
                //detail
                JSONObject json = new JSONObject(result);
                success = json.GetBoolean("success");
                detail = json.GetInt("detail");
                item = new TBRewardItem(json.GetJSONObject("item"));
            }
            if (callback != null)
                callback(success, detail, item);
        });
    }

    //인앱 결제 처리
    public static void InputPayLoad(string inappId, long verify_time, string order_id, System.Action<bool> callback = null)
    {
        // Uses the product's id, priceValue and key from ProductTable; order_id is sent both as it
        // is and as an MD5 hash.
        ProductData data = ProductTable.GetProductData(inappId);
        Dictionary<string, object> param = new Dictionary<string, object>();
        Dictionary<string, object> purchaseData = new Dictionary<string, object>();
        param.Add("developerPayLoad", Util.MD5(order_id));
        param.Add("user_id", TBVariable.userId);
        param.Add("item_id", data.id);
        param.Add("price", data.priceValue);
        // verify_time is sent as both create_time and verify_time.
        param.Add("create_time", verify_time);
        param.Add("verify_time", verify_time);
        param.Add("order_id", order_id);
        param.Add("result", string.Empty);
        param.Add("product_id", data.key);

        // The server gets these fields nested under one "purchaseData" object instead of at the
        // top level.
        purchaseData.Add("purchaseData", param);

        post(FunctionName.inputGooglePayLoad, purchaseData, (HttpStatus status, string result) =>
        {
            bool success = false;
            if (status == HttpStatus.Ok)
            {
                //return bool
                JSONObject json = new JSONObject(result);
                success = json.GetBoolean("success");
            }
            if (callback != null)
                callback(success);
        });
    }

    public static void VerifyiOSPurchase(string inappId, long verify_time, string receipt, System.Action<bool> callback = null)
    {
        // Sends only the user, the table price and the receipt.
        ProductData data = ProductTable.GetProductData(inappId);
        Dictionary<string, object> param = new Dictionary<string, object>();

        param.Add("userId", TBVariable.userId);
        param.Add("price", data.priceValue);
        param.Add("receipt", receipt);

        post(FunctionName.verifyiOSPurchase, param, (HttpStatus status, string result) =>
        {
            bool success = false;
            if (status == HttpStatus.Ok)
            {
                //return bool
                JSONObject json = new JSONObject(result);
                success = json.GetBoolean("success");
            }
            if (callback != null)
                callback(success);
        });
    }

    /// <summary>
    /// Makes the same confirmCoupon call as the overload above but skips the item in the reply.
    /// </summary>
    public static void ConfirmCoupon(string coupon, System.Action<bool, int> callback = null)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("coupon", coupon);
        param.Add("userId", TBVariable.userId);

        post(FunctionName.confirmCoupon, param, (HttpStatus status, string result) =>
        {
            bool success = false;
            int detail = 0;
            if (status == HttpStatus.Ok)
            {
                //return
                //success
                //detail
                JSONObject json = new JSONObject(result);
                success = json.GetBoolean("success");
                detail = json.GetInt("detail");
            }
            if (callback != null)
                callback(success, detail);
        });
    }

    //게임 데이터 Export
    public static void ExportUserData(string data, System.Action<bool, int> callback = null)
    {
        Debug.LogWarning("ExportUserData : " + data);

        // The export is UTF-8, then Aes with Type.None, then base64; ImportUserData reverses these
        // steps in the opposite order.
        byte[] encryptedData = Aes.Encrypt(Encoding.UTF8.GetBytes(data), Aes.Type.None);
        string base64Data = Convert.ToBase64String(encryptedData);

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("uid", TBVariable.userId);
        param.Add("data", base64Data);

        post(FunctionName.userDataBackup, param, (HttpStatus status, string result) =>
        {
            bool success = false;
            int info = 0;
            if (status == HttpStatus.Ok)
            {
                JSONObject json = new JSONObject(result);
                success = json.GetBoolean("success");
                info = json.GetInt("info");
            }
            if (callback != null)
                callback(success, info);
        });
    }

    //게임 데이터 Import
    public static void ImportUserData(System.Action<bool, int, string> callback = null)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("uid", TBVariable.userId);

        post(FunctionName.userDataRestore, param, (HttpStatus status, string result) =>
        {
            bool success = false;
            int info = 0;
            string detail = string.Empty;
            if (status == HttpStatus.Ok)
            {
                JSONObject json = new JSONObject(result);
                success = json.GetBoolean("success");
                info = json.GetInt("info");
                detail = json.GetString("detail");
                byte[] data = null;
                // An empty detail skips decryption and reaches the callback as the empty string.
                if(!string.IsNullOrEmpty(detail))
                {
                    Aes.Decrypt(System.Convert.FromBase64String(detail), Aes.Type.None, out data);
                    detail = System.Text.Encoding.UTF8.GetString(data);
                }
                Debug.LogWarning("ImportUserData : " + detail);
            }
            if (callback != null)
                callback(success, info, detail);
        });
    }
}
