// Stand-in for UnityEngine.Networking: a web request handed on to HttpClient, done before SendWebRequest returns.
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandlerRaw
    {
        internal readonly byte[] data;
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandlerBuffer
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest
    {
        private static readonly HttpClient _client = new HttpClient();
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        public UploadHandlerRaw uploadHandler;
        public DownloadHandlerBuffer downloadHandler;
        public string method = "GET";
        public string url;

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public UniTask SendWebRequest()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (_headers.TryGetValue("Content-Type", out var type))
                {
                    message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(type);
                }
            }
            // The request completes inside this call and blocks the caller, whereas Unity's
            // SendWebRequest returns at once while the request runs.
            var response = Task.Run(() => _client.SendAsync(message)).GetAwaiter().GetResult();
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (downloadHandler != null)
            {
                downloadHandler.text = body;
            }
            // A failing status throws here; Unity instead records it in the request's result and
            // error.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(method + " " + url + ": HTTP " + (int)response.StatusCode + " " + body);
            }
            return new UniTask(Task.CompletedTask);
        }
    }
}
