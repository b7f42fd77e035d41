// Stand-in for UnityEngine.Networking: UnityWebRequest.Post sends a real HTTP POST of the form fields
// (System.Net.Http), synchronously inside SendWebRequest, so results do not depend on timing.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
        public byte[] data { get; internal set; } = new byte[0];
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string url { get; private set; }
        public string method { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; private set; } = new DownloadHandler();
        WWWForm form;

        internal static void Reset() { }

        public static UnityWebRequest Post(string uri, WWWForm postData)
        {
            return new UnityWebRequest { url = uri, method = "POST", form = postData };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                HttpResponseMessage response = method == "POST"
                    ? client.PostAsync(url, new FormUrlEncodedContent(form == null ? new List<KeyValuePair<string, string>>() : form.fields)).Result
                    : client.GetAsync(url).Result;
                responseCode = (long)response.StatusCode;
                downloadHandler.data = response.Content.ReadAsByteArrayAsync().Result;
                downloadHandler.text = System.Text.Encoding.UTF8.GetString(downloadHandler.data);
                if (response.IsSuccessStatusCode) result = Result.Success;
                else
                {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = (e.InnerException ?? e).Message;
            }
            return new UnityWebRequestAsyncOperation { isDone = true, webRequest = this };
        }

        /// <summary>
        /// Does nothing here; in Unity, Dispose releases the request's native resources and aborts
        /// a request still in progress.
        /// </summary>
        public void Dispose() { }
    }
}
