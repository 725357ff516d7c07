// Stand-in for Unity's UnityEngine.Networking UnityWebRequest (GET) and DownloadHandler: a real HTTP GET through
// HttpClient on a worker task; the next frame waits for its end, so the result shows a frame later in virtual time.
// A host that can't be reached (no answer) ends as a network error.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text => Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string url;

        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task<(long, byte[])> get = Task.Run(async () =>
            {
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    return ((long)response.StatusCode, await response.Content.ReadAsByteArrayAsync());
                }
            });
            EngineHost.AddFrameCallback(() =>
            {
                try
                {
                    (responseCode, downloadHandler.data) = get.Result;
                }
                catch (AggregateException)
                {
                    isNetworkError = true;
                }
                isDone = true;
                operation.Done();
                return false;
            });
            return operation;
        }
    }
}
