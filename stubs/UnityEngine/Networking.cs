// Stand-in for UnityEngine.Networking (not Unity's code): a real HTTP request through HttpClient,
// whose answer's body DownloadHandlerFile writes to its path.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static readonly HttpClient client = new HttpClient();
        private readonly string url;
        private readonly string method;
        public DownloadHandlerFile downloadHandler;
        public Result result { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        /// <summary>
        /// Returns a plain AsyncOperation here; Unity returns a UnityWebRequestAsyncOperation.
        /// </summary>
        public AsyncOperation SendWebRequest() => new AsyncOperation { task = Send() };

        private async Task Send()
        {
            try
            {
                using HttpResponseMessage answer = await client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url));
                await File.WriteAllBytesAsync(downloadHandler.path, await answer.Content.ReadAsByteArrayAsync());
                result = answer.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
        }
    }

    public class DownloadHandlerFile
    {
        internal readonly string path;
        public DownloadHandlerFile(string path) => this.path = path;
    }
}
