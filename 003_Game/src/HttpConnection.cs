using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// One HTTP request driven by async callbacks on worker threads. An optional HEAD pass
/// (startContentLength) gets the size, then start() fetches the body. Redirects are followed by
/// hand, and each waiting step arms a 5-second timeout.
/// </summary>
public class HttpConnection
{
	public enum ConnectionError
	{
		None,
		RequestStream,
		Request,
		Write,
		Read,
		Aborted,
		Timeout,
	}

	public enum ConnectionState
	{
		None,
		Headers,
		Data
	}

	public delegate void HttpDoneDelegate(HttpConnection connection);
	public delegate void HttpProgressDelegate(HttpConnection connection);
	public HttpDoneDelegate doneCallback;
	public HttpProgressDelegate progressCallback;

	private enum HttpMethod {	POST, GET, HEAD };
	
	private const string USER_AGENT = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/27.0.1453.110 Safari/537.36";
	private const int DEFAULT_TIMEOUT = 5000;

	// Constructor that takes a file path URL and an optional string to post
	public HttpConnection(string url, Dictionary<string, string> postData)
	{
		State = ConnectionState.None;
		Error = ConnectionError.None;

		url_ = url;
		postData_ = postData;

		LastUrl = url_;

		// appendPostField allocates the builder when it is passed null. With no post data,
		// postBytes_ ends up empty.
		StringBuilder sb = null;
		appendPostField(ref sb, false);

		postBytes_ = System.Text.Encoding.UTF8.GetBytes(sb.ToString());

		// Validation callback for SSL connections
		System.Net.ServicePointManager.ServerCertificateValidationCallback =
			new System.Net.Security.RemoteCertificateValidationCallback(
		        AcceptAllCertifications);
	}

	/// <summary>
	/// Resets the flags for reuse but leaves State and ContentLength as they are.
	/// </summary>
	public void	cleanup()
	{
		if (readStream_ != null)
		{
			readStream_.Dispose();
		}

		if (readBuffer_ != null)
		{
			readBuffer_ = null;
		}

		Error = ConnectionError.None;
		Done = false;
		Aborted = false;
	}

	private void makeRequest(HttpMethod method)
	{
		// GET and HEAD carry the fields in the query string (FullUrl). POST sends the bare URL and
		// puts the fields in the body.
		string url= string.Empty;
		switch(method)
		{
			case HttpMethod.GET:
			case HttpMethod.HEAD:
				url = FullUrl;
				break;

			case HttpMethod.POST:
				url = Url;
				break;
		}

		request_ = (HttpWebRequest)WebRequest.Create(url);
		request_.AllowAutoRedirect = false; // We'll do it ourselves
		request_.UserAgent = USER_AGENT;
		request_.Timeout = 1000; // 1 second to just open the connection
		request_.Method = method.ToString();
	}

	/// <summary>
	/// Only runs from ConnectionState.None. It leaves State at Headers, and start() may follow once
	/// Done is set.
	/// </summary>
	public void startContentLength()
	{
		if (State == ConnectionState.None)
		{
			State = ConnectionState.Headers;
			makeRequest(HttpMethod.HEAD);

			lastResult_ = request_.BeginGetResponse(new AsyncCallback(HeaderCallback), request_);

			SetupTimeout();
		}
	}

	private void HeaderCallback(IAsyncResult ar)
	{
		try
		{
			// A null timer means TimeoutCallback already fired and reported the error, so a late
			// response is dropped.
			if (timer_ == null)
				return;

			lock(timer_)
			{
				timer_.Change(Timeout.Infinite, Timeout.Infinite);
				timer_ = null;
			}

			HttpWebRequest request = (HttpWebRequest) ar.AsyncState;
			response_ = (HttpWebResponse) request.EndGetResponse(ar);

			// Check the redirect URL and start over if needed
			string url = response_.Headers.Get("Location");
			// Any response with a Location header is treated as a redirect, whatever its status.
			// LastUrl records each hop.
			if (url != null)
			{
				url = new Uri(request.RequestUri, url).AbsoluteUri;
				LastUrl = url;
				response_.Close();
				// Redirect, start a new request closing this one
				request_ = (HttpWebRequest)WebRequest.Create(url);
				request_.AllowAutoRedirect = false; // We'll do it ourselves
				request_.UserAgent = USER_AGENT;

				lastResult_ = request_.BeginGetResponse(new AsyncCallback(HeaderCallback), request_);

				SetupTimeout();

				// Note that the previous response is closed here; only the final response is
				// kept so that we still get a content length and such.
			}
			else
			{
				ContentLength = response_.ContentLength;
				markDone();
			}
		}
		catch(Exception ex)
		{
			doError(this.Aborted ? ConnectionError.Aborted : ConnectionError.RequestStream, ex);
		}
	}

	/// <summary>
	/// Begin the request and read the data sent back. The progress
	/// callback is called while data is read and the done callback
	/// is called once no data is left.
	/// </summary>
	public void start()
	{
		// Runs on a fresh connection or after a finished HEAD pass. Done is cleared so callers
		// wait for the body.
		if (this.State == ConnectionState.None || (this.State == ConnectionState.Headers && this.Done))
		{
            Done = false;
			State = ConnectionState.Data;

			if (postData_ != null)
			{
				makeRequest(HttpMethod.POST);

				writeOffset_ = 0;
				request_.ContentLength = postBytes_.Length;
				request_.ContentType = "application/x-www-form-urlencoded";

				lastResult_ = request_.BeginGetRequestStream(new AsyncCallback(RequestStreamCallBack), request_);
			}
			else
			{
				makeRequest(HttpMethod.GET);

				lastResult_ = request_.BeginGetResponse(new AsyncCallback(RequestCallBack), request_);

				SetupTimeout();
			}
		}
	}

	/// <summary>
	/// Every callback's catch checks Aborted, so failures after this report
	/// ConnectionError.Aborted.
	/// </summary>
	public void stop()
	{
		if (request_ != null)
			request_.Abort();

		Aborted = true;
	}

	/// <summary>
	/// One-shot timer of DEFAULT_TIMEOUT ms. Each call replaces timer_, and the response callbacks
	/// disarm it before going on.
	/// </summary>
	private void SetupTimeout()
	{
		timer_ = new Timer(new TimerCallback(obj => { TimeoutCallback(); }), null, DEFAULT_TIMEOUT, Timeout.Infinite);
	}

	// Have to do locking around timer because it could be executed when its counter expires but
	// we accidently change/kill that instance of the timer because its been superceded with another action
	private void	TimeoutCallback()
	{
		Timer t = timer_;
		if (t == null)
			return;

		lock(t)
		{
			timer_ = null;
			request_.Abort();
			doError(ConnectionError.Timeout, null);
        }
	}

	private void RequestStreamCallBack(IAsyncResult ar)
	{
		try
		{
			HttpWebRequest request = (HttpWebRequest)ar.AsyncState;

			Stream requestStream = request.EndGetRequestStream(ar);
			requestStream.ReadTimeout = DEFAULT_TIMEOUT;
			requestStream.WriteTimeout = DEFAULT_TIMEOUT;

			// The body goes out in 1024-byte chunks, and WriteCallBack continues from
			// writeOffset_.
			lastResult_ = requestStream.BeginWrite(postBytes_, writeOffset_, Mathf.Min(1024, postBytes_.Length), new AsyncCallback(WriteCallBack), requestStream);
		}
		catch (Exception ex)
		{
			doError(this.Aborted ? ConnectionError.Aborted : ConnectionError.RequestStream, ex);
		}
	}

	private void RequestCallBack(IAsyncResult ar)
	{
		try
		{
			if (timer_ == null)
				return;

			lock(timer_)
			{
				timer_.Change(Timeout.Infinite, Timeout.Infinite);
				timer_ = null;
			}

			HttpWebRequest request = (HttpWebRequest) ar.AsyncState;
			response_ = (HttpWebResponse) request.EndGetResponse(ar);

			string url = response_.Headers.Get("Location");
			if (url != null)
			{
				url = new Uri(request.RequestUri, url).AbsoluteUri;
				LastUrl = url;
				response_.Close();
				// Redirect, start a new request closing this one
				request_ = (HttpWebRequest)WebRequest.Create(url);
				request_.AllowAutoRedirect = false; // We'll do it ourselves
				request_.UserAgent = USER_AGENT;

				lastResult_ = request_.BeginGetResponse(new AsyncCallback(RequestCallBack), request_);

				SetupTimeout();

				// Note that the previous response is closed here; only the final response is
				// kept so that we still get a content length and such.
			}
			else
			{
				// Final state has been reached
				ContentLength = response_.ContentLength;

				readBuffer_ = new Byte[1024];
				readStream_ = new MemoryStream();
				ReadLength = 0;

				// The body is read unless Content-Length is zero; an unknown length (-1, as in a
				// chunked response) is read until the stream ends.
				if (ContentLength != 0)
				{
					Stream rs = response_.GetResponseStream();

					lastResult_ = rs.BeginRead(readBuffer_, 0, readBuffer_.Length, new AsyncCallback(ReadCallBack), rs);
				}
				else
				{
					markDone();
				}
			}
		}
		catch(Exception ex)
		{
			doError(this.Aborted ? ConnectionError.Aborted : ConnectionError.Read, ex);
		}
	}

	void WriteCallBack(IAsyncResult ar)
	{
		try
		{
			Stream os = (Stream)ar.AsyncState;
			os.EndWrite(ar);

			// Example: 2500 bytes go out as 1024 at 0, 1024 at 1024 and 452 at 2048. The offset
			// then reaches 3072, which passes the length, and the response is requested.
			writeOffset_ += 1024;
			if (writeOffset_ >= postBytes_.Length)
			{
				// When done, start waiting for the data we're going to be sent
				lastResult_ = request_.BeginGetResponse(new AsyncCallback(RequestCallBack), request_);
			}
			else
			{
				lastResult_ = os.BeginWrite(postBytes_, writeOffset_, Mathf.Min(1024, postBytes_.Length - writeOffset_), new AsyncCallback(WriteCallBack), os);
			}

			SetupTimeout();
		}
		catch(Exception ex)
		{
			doError(this.Aborted ? ConnectionError.Aborted : ConnectionError.Write, ex);
		}
	}

	void ReadCallBack(IAsyncResult ar)
	{
		try
		{
			Stream rs = (Stream)ar.AsyncState;
			int read = rs.EndRead(ar);

			if (read > 0)
			{
				ReadLength += read;
				readStream_.Write(readBuffer_, 0, read);
			}

			// Progress fires after every read, including the final zero-byte one.
			if (progressCallback != null)
			{
				progressCallback(this);
			}

			// Check for final state
			if (read <= 0)
			{
				rs.Close();

				markDone();
			}
			else
			{
				// still stuff to read
				lastResult_ = rs.BeginRead(readBuffer_, 0, readBuffer_.Length, new AsyncCallback(ReadCallBack), rs);
			}
		}
		catch(Exception ex)
		{
			doError(this.Aborted ? ConnectionError.Aborted : ConnectionError.Read, ex);
		}
	}

	/// <summary>
	/// This is also the end point for errors via doError. readStream_ is kept, so Data stays
	/// readable after completion.
	/// </summary>
	private void markDone()
	{
		if (response_ != null)
			response_.Close();

		this.Done = true;

		readBuffer_ = null;

		if (doneCallback != null)
		{
			doneCallback(this);
		}
	}

	/// <summary>
	/// Gets the full connection Url with the additional post data in the URL.
	/// </summary>
	/// <value>URL with post data appended.</value>
	public string FullUrl
	{
		get
		{
			StringBuilder url = new StringBuilder();
			url.Append(url_);
			appendPostField(ref url, true);
			return url.ToString();
		}
	}

	/// <summary>
	/// Builds "k1=v1&amp;k2=v2", prefixed with '?' when includeQueryChar is set. For example, {a:1,
	/// b:2} gives "?a=1&amp;b=2". Values are appended as given.
	/// </summary>
	private void appendPostField(ref StringBuilder sb, bool includeQueryChar)
	{
		// StringBuilder is passed by reference because this function may also modify the caller's string

		if (sb == null)
			sb = new StringBuilder();

		if (postData_ != null)
		{
			bool first = true;
			foreach(KeyValuePair<string, string> pair in postData_)
			{
				if (first)
				{
					if (includeQueryChar)
						sb.Append('?');
				}
				else
				{
					sb.Append('&');
				}

				sb.Append(pair.Key);
				sb.Append('=');
				sb.Append(pair.Value);

				first = false;
			}
		}
	}

	/// <summary>
	/// Every failure ends through markDone, so doneCallback fires for errors too, with Error set.
	/// </summary>
	private void doError(ConnectionError e, object o)
	{
		if (o != null)
			Debug.LogWarning(this.FullUrl + Environment.NewLine + o.ToString());
		this.Error = e;
		markDone();
	}

	public string Url
	{
		get { return url_; }
	}

	/// <summary>
	/// Gets whether the connection was aborted.
	/// </summary>
	/// <value><c>true</c> if aborted; otherwise, <c>false</c>.</value>
	public bool Aborted { get; private set; }

	/// <summary>
	/// Gets whether the connection is done.
	/// </summary>
	/// <value><c>true</c> if done; otherwise, <c>false</c>.</value>
	public bool Done { get; private set; }

	public byte[] Data
	{
		// Null whenever any error was recorded, including a timeout or an abort.
		get { return Error == ConnectionError.None ? readStream_.ToArray() : null; }
	}

	/// <summary>
	/// Gets the error.
	/// </summary>
	/// <value>The error.</value>
	public ConnectionError Error { get; private set; }

	/// <summary>
	/// Gets the state.
	/// </summary>
	/// <value>The state.</value>
	public ConnectionState State { get; private set; }

	/// <summary>
	/// Gets the length of the content.
	/// </summary>
	/// <value>The length of the content.</value>
	public long ContentLength { get; private set; }

	/// <summary>
	/// The number of data bytes read so far.
	/// </summary>
	/// <value>The length read.</value>
	public long ReadLength { get; private set; }

	/// <summary>
	/// The last URL in case of redirection
	/// </summary>
	public string LastUrl { get; private set; }

	/// <summary>
	/// Every constructor installs this process-wide. It accepts a certificate only when no SSL
	/// policy errors were reported.
	/// </summary>
	public bool AcceptAllCertifications(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
	{
		return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
	}

	private string url_;
	private Dictionary<string, string> postData_;
	private HttpWebRequest request_;
	private IAsyncResult lastResult_;
	private Timer timer_;
	private HttpWebResponse response_;

	private MemoryStream readStream_;
	private Byte[] readBuffer_;
	private int writeOffset_;
	private byte[] postBytes_;
}
