// Стенд Unity: AsyncOperation и UnityWebRequest (file:// читается с диска сразу, http(s) идёт через HttpClient).
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
    public class AsyncOperation
    {
        private readonly object gate = new object();
        private Action<AsyncOperation> handlers;

        public bool isDone { get; private set; }

        // Как в Unity: подписчик, добавленный после завершения, вызывается сразу
        public event Action<AsyncOperation> completed
        {
            add
            {
                lock (gate)
                {
                    if (!isDone)
                    {
                        handlers += value;
                        return;
                    }
                }

                value?.Invoke(this);
            }
            remove
            {
                lock (gate)
                {
                    handlers -= value;
                }
            }
        }

        internal void Complete()
        {
            Action<AsyncOperation> toCall;
            lock (gate)
            {
                isDone = true;
                toCall = handlers;
                handlers = null;
            }

            toCall?.Invoke(this);
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        internal UnityWebRequest(Uri uri, DownloadHandler downloadHandler)
        {
            this.uri = uri;
            this.downloadHandler = downloadHandler;
        }

        public Uri uri { get; }
        public DownloadHandler downloadHandler { get; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Get(Uri uri) => new UnityWebRequest(uri, new DownloadHandler());

        // Стенд: нативных буферов нет, освобождать нечего
        public void Dispose()
        {
        }

        /// <summary>
        /// A second call sends the request again, whereas Unity throws InvalidOperationException
        /// when a UnityWebRequest is sent twice.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
            if (!uri.IsFile)
            {
                _ = SendHttp(operation);
                return operation;
            }

            // Локальный файл: синхронно, операция готова к возврату
            try
            {
                downloadHandler.data = File.ReadAllBytes(uri.LocalPath);
                responseCode = 200;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                isNetworkError = true;
                error = "Cannot read file " + uri.LocalPath;
            }

            operation.Complete();
            return operation;
        }

        private async Task SendHttp(UnityWebRequestAsyncOperation operation)
        {
            try
            {
                using HttpResponseMessage response = await client.GetAsync(uri);
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                responseCode = (long)response.StatusCode;
                if (responseCode >= 400)
                {
                    isHttpError = true;
                    error = $"HTTP/{response.Version} {responseCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }

            operation.Complete();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(Uri uri) => new UnityWebRequest(uri, new DownloadHandlerTexture());
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        // JPEG и PNG через StbImageSharp; строки переворачиваются, чтобы первым шёл нижний ряд, как в Unity
        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (www.isNetworkError || www.isHttpError || !(www.downloadHandler is DownloadHandlerTexture))
            {
                throw new InvalidOperationException("Cannot get content from an unsuccessful UnityWebRequest");
            }

            ImageResult image = ImageResult.FromMemory(www.downloadHandler.data, ColorComponents.RedGreenBlueAlpha);
            int w = image.Width;
            int h = image.Height;
            byte[] d = image.Data;
            var pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = ((h - 1 - y) * w + x) * 4;
                    pixels[y * w + x] = new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
                }
            }

            var texture = new Texture2D(w, h);
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
