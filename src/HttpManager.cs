using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Posts a byte body and hands back the status and the response bytes on the main thread: the
/// request runs as a Task that a coroutine on a helper object polls once a frame.
/// </summary>
public class HttpManager : MonoBehaviour
{
    public const int TIMEOUT = 40;
    public const string TAG = "HttpManager";

    /// <summary>
    /// The same codes as AsyncWebRequest and RalvarenWebRequest. Unknown and Timeout exist only on
    /// the client side.
    /// </summary>
    public enum HttpStatus
    {
        Ok = 200,
        BadRequest = 400,
        Forbidden = 403,
        NotFound = 404,
        ServerException = 500,
        Unknown = 9999,
        Timeout = 10000
    }

    private static HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(TIMEOUT) };

    private static HttpManager m_instance;
    private static HttpManager Instance
    {
        get
        {
            if (!m_instance)
            {
                m_instance = new GameObject(TAG).AddComponent<HttpManager>();
                DontDestroyOnLoad(m_instance);
            }
            return m_instance;
        }
    }

    public static void Post(string url, byte[] body, Action<HttpStatus, byte[]> callback)
    {
        Instance.StartCoroutine(Instance._Post(url, body, callback));
    }

    private IEnumerator _Post(string url, byte[] body, Action<HttpStatus, byte[]> callback)
    {
        Task<HttpResponseMessage> task = s_client.PostAsync(url, new ByteArrayContent(body));

        while (!task.IsCompleted)
        {
            yield return null;
        }

        HttpStatus status = HttpStatus.Unknown;
        byte[] data = new byte[0];

        if (task.IsCanceled)
        {
            // HttpClient reports its timeout as a cancelled task.
            status = HttpStatus.Timeout;
        }
        else if (!task.IsFaulted)
        {
            HttpResponseMessage response = task.Result;
            int code = (int)response.StatusCode;
            if (response.IsSuccessStatusCode)
            {
                status = HttpStatus.Ok;
                // The body is already buffered when PostAsync completes.
                data = response.Content.ReadAsByteArrayAsync().Result;
            }
            else if (Enum.IsDefined(typeof(HttpStatus), code))
            {
                status = (HttpStatus)code;
            }
        }

        if (callback != null)
        {
            callback(status, data);
        }
    }
}
