// Stand-in for the game's Android web plugin (the Java class com.rentalia.SOLVEDEXWeb, reached
// through the Android bridge by SOLVEDEXWeb.cs). Requests are sent over System.Net.Http: addRequest
// keeps the method, address, body and headers under a new id, startRequest sends it in the
// background, and the finished flag, status code, body and headers are read back by id. The game
// polls the finished flag once a frame and times requests out in game time; the headless frame loop
// runs faster than the clock, so a poll of a pending request lasts up to one frame's real time. As
// a native request, none is finished in the frame it started in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace com.rentalia
{
    /// <summary>
    /// Every access to the requests dictionary goes through a lock on it, while Send runs on the
    /// thread pool and writes the answer into its Request object without that lock. Send fills in
    /// the headers, body and status before it sets the volatile finished flag and the done event,
    /// so a reader that sees finished also sees the answer. An unknown or removed id reads as
    /// finished, with status 0, no body and no headers. Removing a request cancels its token, so a
    /// send still in flight ends in the catch.
    /// </summary>
    public static class SOLVEDEXWeb
    {
        private class Request
        {
            public string method;
            public string address;
            public byte[] postData;
            public string[] headerNames;
            public string[] headerValues;
            public readonly CancellationTokenSource cancel = new CancellationTokenSource();
            public volatile bool finished;
            public readonly ManualResetEventSlim done = new ManualResetEventSlim();
            public float startTime;
            public long statusCode;
            public string data;
            public Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private static readonly HttpClient client = new HttpClient();
        private static readonly Dictionary<long, Request> requests = new Dictionary<long, Request>();
        private static long lastId;

        public static long addRequest(string requestType, string address, byte[] postData, string[] headerNames, string[] headerValues)
        {
            Request request = new Request
            {
                method = requestType,
                address = address,
                postData = postData,
                headerNames = headerNames,
                headerValues = headerValues,
            };
            lock (requests)
            {
                requests[++lastId] = request;
                return lastId;
            }
        }

        public static void startRequest(long id)
        {
            Request request = Find(id);
            if (request != null)
            {
                request.startTime = UnityEngine.Time.time;
                Task.Run(() => Send(request));
            }
        }

        public static bool isRequestFinished(long id)
        {
            Request request = Find(id);
            return request == null || (UnityEngine.Time.time != request.startTime && request.done.Wait(TimeSpan.FromSeconds(UnityEngine.Engine.FrameTime)));
        }

        public static long getRequestStatusCode(long id)
        {
            Request request = Find(id);
            return request != null && request.finished ? request.statusCode : 0;
        }

        public static string getRequestData(long id)
        {
            Request request = Find(id);
            return request != null && request.finished ? request.data : null;
        }

        public static string getRequestHeader(long id, string name)
        {
            Request request = Find(id);
            string value;
            if (request != null && request.finished && name != null && request.responseHeaders.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }

        public static void removeRequest(long id)
        {
            Request request;
            lock (requests)
            {
                if (!requests.TryGetValue(id, out request))
                {
                    return;
                }
                requests.Remove(id);
            }
            request.cancel.Cancel();
        }

        public static void removeAllFinishedRequests()
        {
            lock (requests)
            {
                foreach (long id in requests.Where(r => r.Value.finished).Select(r => r.Key).ToList())
                {
                    requests.Remove(id);
                }
            }
        }

        public static void removeAllRequests()
        {
            List<Request> removed;
            lock (requests)
            {
                removed = requests.Values.ToList();
                requests.Clear();
            }
            foreach (Request request in removed)
            {
                request.cancel.Cancel();
            }
        }

        private static Request Find(long id)
        {
            Request request;
            lock (requests)
            {
                return requests.TryGetValue(id, out request) ? request : null;
            }
        }

        private static async Task Send(Request request)
        {
            try
            {
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.method), request.address))
                {
                    string contentType = null;
                    if (request.headerNames != null && request.headerValues != null)
                    {
                        for (int i = 0; i < request.headerNames.Length && i < request.headerValues.Length; i++)
                        {
                            if (string.Equals(request.headerNames[i], "Content-Type", StringComparison.OrdinalIgnoreCase))
                            {
                                contentType = request.headerValues[i];
                            }
                            else
                            {
                                message.Headers.TryAddWithoutValidation(request.headerNames[i], request.headerValues[i] ?? string.Empty);
                            }
                        }
                    }
                    if (request.postData != null)
                    {
                        message.Content = new ByteArrayContent(request.postData);
                        if (contentType != null)
                        {
                            message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                        }
                    }
                    using (HttpResponseMessage response = await client.SendAsync(message, request.cancel.Token).ConfigureAwait(false))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync(request.cancel.Token).ConfigureAwait(false);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers.Concat(response.Content.Headers))
                        {
                            request.responseHeaders[h.Key] = string.Join(",", h.Value);
                        }
                        request.data = Encoding.UTF8.GetString(body);
                        request.statusCode = (long)response.StatusCode;
                    }
                }
            }
            catch (Exception)
            {
                // No answer (refused, timed out, removed): status 0 and no body, as a failed connection.
                request.statusCode = 0;
                request.data = null;
            }
            request.finished = true;
            request.done.Set();
        }
    }
}
