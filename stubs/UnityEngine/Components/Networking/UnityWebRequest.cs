// Stand-in for the engine's UnityWebRequest: never touches the network; the host answers requests through UnityWebRequest.Handler.
using System;
using System.Collections.Generic;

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
        // Without a handler, or when it throws, the request ends in a connection error.
        public static Func<string, string> Handler;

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
            if (Handler == null)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
                return;
            }
            string body;
            try
            {
                body = Handler(url);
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
