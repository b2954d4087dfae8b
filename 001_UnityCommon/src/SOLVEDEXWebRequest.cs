/*
 * Sends an HTTP request through the SOLVEDEXWeb API, which identifies each request by a numeric
 * id, and exposes the result through IWebRequest. Send registers the request with the
 * SOLVEDEXWebController singleton, starts the request, and runs a coroutine on the controller that
 * checks every frame whether the request has finished. When it finishes, the response body, status
 * and header lookup are filled in from the id. A second coroutine, started when timeout is
 * positive, marks the request as failed after that many seconds if it is still pending.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using UnityCommon.Singleton;
using UnityEngine;

public class SOLVEDEXWebRequest : IWebRequest
{
    // =========
    // Public API
    // =========

    public int timeout = 30;

    /// <summary>
    /// BeginSending copies these into parallel key and value arrays when the request is sent, so
    /// entries added after Send are not sent.
    /// </summary>
    public Dictionary<string, string> headers = new Dictionary<string, string>();

    public bool isDone { get; private set; }

    private string method;
    private string url;
    private byte[] postData;

    public long requestId;
    private Action<SOLVEDEXWebRequest> onDone;
    public float doneTime;
    public Exception exception;
    public Response response;

    public class Headers
    {
        public long requestId;

        public Headers() { }

        public string Get(string key)
        {
            // A requestId of -1 marks the empty response built on timeout, so Get returns an empty
            // string instead of asking SOLVEDEXWeb.
            if (requestId >= 0)
            {
                return SOLVEDEXWeb.getRequestHeader(requestId, key);
            }
            else
            {
                return string.Empty;
            }
        }
    }

    public class Response : IWebResponse
    {
        public byte[] Bytes;
        public Headers headers = new Headers();
        public long status;

        public Response() { }

        byte[] IWebResponse.Bytes { get { return Bytes; } }

        long IWebResponse.status { get { return status; } }
    }

    // =========
    // Constructors
    // =========

    public SOLVEDEXWebRequest(string method, string url)
    {
        this.method = method;
        this.url = url;
    }

    public SOLVEDEXWebRequest(string url, WWWForm form)
    {
        this.method = "POST";
        this.url = url;
        this.postData = form.data;
        // The headers are copied with Dictionary.Add, so a key that is already in headers throws
        // ArgumentException.
        foreach (string key in form.headers.Keys)
        {
            this.headers.Add(key, form.headers[key]);
        }
    }

    public SOLVEDEXWebRequest(string method, string url, byte[] bytes)
    {
        this.method = method;
        this.url = url;
        this.postData = bytes;
    }

    public Coroutine Send(Action<SOLVEDEXWebRequest> OnDone)
    {
        this.onDone = OnDone;
        return this.Send();
    }
    public Coroutine Send()
    {
        BeginSending();

        SOLVEDEXWebController.Instance.Add(this);
        return SOLVEDEXWebController.Instance.StartCoroutine(this.Wait());
    }

    IEnumerator Wait()
    {
        // yield return null resumes the check once per frame, so completion is seen at most one
        // frame late.
        while (!SOLVEDEXWeb.isRequestDone(requestId))
        {
            yield return null;
        }

        isDone = true;
        doneTime = Time.time;
        string responseData = SOLVEDEXWeb.getRequestData(requestId);
        this.response = new Response()
        {
            Bytes = responseData == null ? new byte[0] : Encoding.UTF8.GetBytes(responseData),
            headers = new Headers() { requestId = requestId },
            status = SOLVEDEXWeb.getRequestStatus(requestId),
        };

        if (onDone != null)
            onDone.Invoke(this);
    }

    IEnumerator Timeout()
    {
        yield return new WaitForSeconds(timeout);
        // This only acts if Wait has not already set isDone, so a response that arrives before the
        // timeout is kept.
        if (isDone == false)
        {
            exception = new TimeoutException("Web request timed out");
            this.isDone = true;
            this.doneTime = Time.time;
            this.response = new Response()
            {
                headers = new Headers() { requestId = -1 },
            };
            SOLVEDEXWebController.Instance.Remove(this);
            SOLVEDEXWeb.removeRequest(requestId);
        }
    }

    private void BeginSending()
    {
        isDone = false;

        string[] headerkeys = null, headervalues = null;

        // With no headers, both arrays stay null when passed to addRequest.
        if (headers.Count > 0)
        {
            headerkeys = new string[headers.Count];
            headervalues = new string[headers.Count];
            int index = 0;
            foreach (KeyValuePair<string, string> kvp in headers)
            {
                headerkeys[index] = kvp.Key;
                headervalues[index] = kvp.Value;
                index++;
            }
        }

        this.requestId = SOLVEDEXWeb.addRequest(method, url, postData, headerkeys, headervalues);
        SOLVEDEXWeb.startRequest(requestId);

        // A timeout of zero or less starts no timeout coroutine, so the request can wait without
        // limit.
        if (timeout > 0)
        {
            SOLVEDEXWebController.Instance.StartCoroutine(Timeout());
        }
    }

    IWebResponse IWebRequest.response { get { return response; } }

    Exception IWebRequest.exception { get { return exception; } }
}
