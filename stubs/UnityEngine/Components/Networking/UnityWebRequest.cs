// Stand-in for the engine's UnityWebRequest: never touches the network; requests are answered by UnityWebRequest.Handler, or else by the files of a local page folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        // Set by the host: maps a URL to the response body; null means the page does not exist (HTTP 404).
        // When it throws, the request ends in a connection error.
        public static Func<string, string> Handler;

        // Without a handler, a URL (less its scheme) names a file in this folder: the setting WEB_PAGES, else "web" in the
        // working directory. A missing file is a 404; a missing folder, a connection error.
        public static string PageFolder = Environment.GetEnvironmentVariable("WEB_PAGES") ?? "web";

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private UnityWebRequestAsyncOperation operation;

        private UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public bool isDone => result != Result.InProgress;

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        // The body is not passed on: the host handler only sees the URL.
        public static UnityWebRequest Post(Uri uri, string postData, string contentType)
        {
            var request = new UnityWebRequest(uri.ToString());
            request.SetRequestHeader("Content-Type", contentType);
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        // Answers at once; the returned operation is already done.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its dispatch cannot be repeated.");
            }
            Respond();
            operation = new UnityWebRequestAsyncOperation();
            operation.Complete();
            return operation;
        }

        private void Respond()
        {
            string body;
            try
            {
                body = (Handler ?? ReadPage)(url);
            }
            catch (Exception exception)
            {
                result = Result.ConnectionError;
                error = exception.Message;
                return;
            }
            if (body == null)
            {
                result = Result.ProtocolError;
                responseCode = 404;
                error = "HTTP/1.1 404 Not Found";
                return;
            }
            result = Result.Success;
            responseCode = 200;
            downloadHandler.text = body;
        }

        private static string ReadPage(string url)
        {
            if (!Directory.Exists(PageFolder))
            {
                throw new IOException("Cannot connect to destination host");
            }
            string path = Path.Combine(PageFolder, url.Contains("://") ? url.Substring(url.IndexOf("://") + 3) : url);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }
}
