using UnityEngine;
using System;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Queues web requests and runs them one at a time on a coroutine. The instance destroys itself
/// once the queue is empty.
/// </summary>
public class AsyncWebRequest : MonoBehaviour {

	public const int TIMEOUT = 40;
	public const string TAG = "AsyncWebRequest";
    public const string CERT_PATH = "";

	#region Singleton
	private static AsyncWebRequest m_instance;
	public static AsyncWebRequest Instance {
		get {
			// The Unity null check also catches an instance destroyed by doRequest, so the next
			// call builds a fresh GameObject with a new queue.
			if(!m_instance) {
				m_instance = new GameObject(TAG).AddComponent<AsyncWebRequest>();
				DontDestroyOnLoad(m_instance);
				m_instance._init();
			}
			return m_instance;
		}
	}


	#endregion

	private bool m_isInit;

	public delegate void CallbackString (HttpStatus status, string data);

	public enum Method {
		GET,
		POST,
		
	}
	
	public enum HttpStatus {
		Ok = 200,
		BadRequest = 400,
		Forbidden = 403,
		NotFound = 404,
		ServerException = 500,
		Unknown = 9999,
		Timeout = 10000
	}
	
	protected class PostObject {
		private string m_url;
		private Method m_method;
		private CallbackString m_callBackString;
		private Dictionary<string,string> m_param;
		public long loadTime;
		public System.DateTime createTime;

		public PostObject(string url, Dictionary<string,string> param,Method method, CallbackString callback)
		{
			m_url = url;
			m_param = param;
			m_method = method;
			m_callBackString = callback;
			createTime = System.DateTime.Now;
			loadTime = 0;
		} //end constructor
		
		public string url {
			get {return m_url;}
		}
		
		public Method Method {
			get {return m_method;}
		}
		
		public CallbackString callBackString {
			get {return m_callBackString;}
		}

		public Dictionary<string,string> param {
			get {return m_param;}
		}
	} //end class
	
	/// <summary>
	/// Enqueues and then tries to start the queue. If a request is already in flight, this one
	/// waits its turn.
	/// </summary>
	public static void Post(string url, Dictionary<string,string> param, CallbackString callback) {
		Instance.Enqueue(new PostObject(url, param, Method.POST, callback));
		Instance.doRequest();
	}
	
	public static void Get(string url, Dictionary<string,string> param, CallbackString callback) {
		Instance.Enqueue(new PostObject(url, param, Method.GET, callback));
		Instance.doRequest();
	}
	
	/// <summary>
	/// Returns null, so no client certificate is sent, when CERT_PATH is empty or no TextAsset is
	/// found at that Resources path.
	/// </summary>
	protected System.Security.Cryptography.X509Certificates.X509Certificate2 _GetCert() {
        if (string.IsNullOrEmpty(AsyncWebRequest.CERT_PATH) )
        {
            return null;
        }
        TextAsset asset = Resources.Load<TextAsset>(AsyncWebRequest.CERT_PATH);
        if (asset == null)
        {
            return null;
        }
        X509Certificate2 ret = new X509Certificate2(asset.bytes);
        return ret;
	}
	
	protected virtual HttpWebRequest _GetRequest(PostObject postObj) {
		// The parameters are form-encoded into the query string of a GET and the body of a POST.
		string param = string.Empty;
		if (postObj.param != null) {
			foreach (KeyValuePair<string,string> pair in postObj.param) {
				param += (param.Length > 0 ? "&" : "") + Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value);
			}
		}
		string url = postObj.Method == Method.GET && param.Length > 0 ? postObj.url + (postObj.url.Contains("?") ? "&" : "?") + param : postObj.url;
		HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
		X509Certificate2 cert = _GetCert();
		if( cert != null ) {
			req.ClientCertificates.Add(cert);
		}
		// The HTTP verb is the enum member's name, "GET" or "POST".
		req.Method = postObj.Method.ToString();
		req.ContentType = "application/x-www-form-urlencoded";
		if (postObj.Method == Method.POST) {
			byte[] data = System.Text.Encoding.UTF8.GetBytes(param);
			req.ContentLength = data.Length;
			using (Stream requestStream = req.GetRequestStream()) {
				requestStream.Write(data, 0, data.Length);
			}
		}
		return req;
	}
	
	private Queue<PostObject> m_downloadQueue;
	private PostObject m_currentQueue;
	
	private void Enqueue(PostObject httpQueue) {
		m_downloadQueue.Enqueue(httpQueue);
	}

    public bool isLoading
    {
        get;
        protected set;
    }

	#region HTTPREQUEST
	/// <summary>
	/// Returns without doing anything while a request is in flight. Otherwise it starts the next
	/// request, or tears down the singleton when nothing is queued.
	/// </summary>
	private void doRequest() {
        lock (this)
        {
            if (isLoading) //此時正在正求中
            {
                return;
            }

            if (m_downloadQueue.Count > 0)
            {
                m_currentQueue = m_downloadQueue.Dequeue();
                StartCoroutine(_getResponse(m_currentQueue));
            }
            else
            {
                Destroy(this.gameObject);
                m_instance = null;
            }
        }
	}
	
	public class RequestState {
		public WebRequest webRequest;
		public WebResponse webResponse;
		public string errorMessage;
		public RegisteredWaitHandle waitHandle;
		
		public RequestState()
		{
			webRequest = null;
			webResponse = null;
			errorMessage = null;
		} //end constructor
	} //end class
	
	//Request Progress
	private IEnumerator _getResponse(PostObject queue) {
		queue.loadTime = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        isLoading = true;
		HttpStatus status = HttpStatus.Ok;
		WebRequest webRequest = _GetRequest(queue);
		RequestState requestState = new RequestState();
		requestState.webRequest = webRequest;
		IAsyncResult awr = webRequest.BeginGetResponse(new AsyncCallback(RespCallback), requestState);
		// If the wait handle is not signalled within TIMEOUT * 1000 = 40000 ms,
		// ScanTimeoutCallback aborts the request. The callback fires only once.
		requestState.waitHandle = ThreadPool.RegisterWaitForSingleObject(awr.AsyncWaitHandle, new WaitOrTimerCallback(ScanTimeoutCallback), requestState, TIMEOUT * 1000, true);
		// Polls once per frame instead of blocking the main thread on the thread-pool response,
		// until RespCallback, which runs after completion, has stored the response or the error.
		while (!awr.IsCompleted || (requestState.webResponse == null && requestState.errorMessage == null)) {
			yield return null;
		}
		// Status is taken from digits found anywhere in the exception message, checked in the
		// order 404, 400, 403, 500. An unmatched message, such as a refused connection, is Unknown.
		if(requestState != null && requestState.errorMessage != null){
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
				status = HttpStatus.Timeout;
			}
			else
			{
				status = HttpStatus.Unknown;
			}
		}
		
		// On error there is no response, so the callback receives an empty string.
		WebResponse res = requestState.webResponse;
		string strResult = string.Empty;
		if (res != null) {
			var srReadData = new StreamReader(res.GetResponseStream(), System.Text.Encoding.UTF8);
			strResult = srReadData.ReadToEnd();
			srReadData.Close();
			res.Close();
		}
		try {
			if(queue.callBackString != null){
				queue.callBackString(status, strResult);
			}
		} finally {
			// Must be cleared before doRequest, or doRequest returns early and the queue stalls;
			// both run even when the callback throws.
			isLoading = false;
			doRequest();
		}
	}
	
	private void _init() {
		if(!m_isInit) {
            m_isInit = true;
            m_downloadQueue = new Queue<PostObject>();
			// Replaces the process-wide validation callback, which affects every HttpWebRequest in
			// the app.
			ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;
		}
	}
	private void Awake() {
        _init();
	}
	
	
	public static void log(string prefix, string type, string log){

	}
	
	
	/// <summary>
	/// Runs on a thread-pool thread. It stores either the response or the WebException message for
	/// the coroutine to read.
	/// </summary>
	private void RespCallback(IAsyncResult asyncResult) {
		RequestState state = (RequestState)asyncResult.AsyncState;
		WebRequest request = state.webRequest;
		try {
			state.webResponse = request.EndGetResponse(asyncResult);
		} catch (WebException ex) {
			// A timeout's message, written before the abort that ends up here, is kept.
			if (state.errorMessage == null) {
				state.errorMessage = ex.Message;
			}
		}
	}
	
	private void ScanTimeoutCallback(object state, bool timedOut) {
		if (timedOut) {
			RequestState requestState = state as RequestState;
			if (requestState != null) {
				requestState.errorMessage = HttpStatus.Timeout.ToString();
				requestState.webRequest.Abort();
			}
		} else {
			// Null when the request completed before the registration returned.
			RegisteredWaitHandle handle = ((RequestState)state).waitHandle;
			if (handle != null) {
				handle.Unregister(null);
			}
		}
	}

	
	/// <summary>
	/// Name mismatch or a missing certificate is rejected. With no policy errors the certificate is
	/// accepted. Otherwise every chain status except RevocationStatusUnknown rebuilds the chain
	/// with online revocation checking, and any failed rebuild rejects it.
	/// </summary>
	public bool MyRemoteCertificateValidationCallback(System.Object sender,
	                                                  X509Certificate certificate,
	                                                  X509Chain chain,
	                                                  SslPolicyErrors sslPolicyErrors){
		bool isOk = true;
		// A missing certificate or a host name that does not match the certificate is always rejected.
		if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0) {
			return false;
		}
		// If there are errors in the certificate chain, look at each error to determine the cause.
		if (sslPolicyErrors != SslPolicyErrors.None) {
			for (int i=0; i<chain.ChainStatus.Length; i++) {
				if ((chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)){
					chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
					chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
					chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan (0, 1, 0);
					chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
					bool chainIsValid = chain.Build ((X509Certificate2)certificate);
					if (!chainIsValid){
						isOk = false;
					}
				}
			}
		}
		
		return isOk;
	}
	#endregion /// END HTTPREQUEST HERE
	
} //end class
