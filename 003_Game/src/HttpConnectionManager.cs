using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs queued HttpConnections through a fixed number of slots in two phases: HEAD requests for
/// sizes (Info), then body downloads (Downloading). doneCallback receives each finished download
/// and each failed size check.
/// </summary>
public class HttpConnectionManager
{
	private HttpConnection[] activeConnections_;
	private List<HttpConnection> pendingConnections_ = new List<HttpConnection>();
	private List<HttpConnection> completedConnections_ = new List<HttpConnection>();
	public enum ConnectionState
	{
		Idle,
		Info,
		WaitForDownload,
		Downloading,
		Finished,
        FinishedWithErrors,
		Aborting,
		Aborted
	}

	public HttpConnection.HttpDoneDelegate doneCallback;

	public HttpConnectionManager(int maxConnections, HttpConnection.HttpDoneDelegate doneCallback)
	{
		this.doneCallback = doneCallback;
		State = ConnectionState.Idle;
		MaxConnections = maxConnections;
		activeConnections_ = new HttpConnection[MaxConnections];
	}

	// Restart the manager after being finished or stopped
	public void Reset()
	{
		if (State == ConnectionState.Finished || State == ConnectionState.FinishedWithErrors || State == ConnectionState.Aborted)
		{
			for(int i = 0; i < activeConnections_.Length; ++i)
				activeConnections_[i] = null;

			pendingConnections_.Clear();
			completedConnections_.Clear();

			State = ConnectionState.Idle;
		}
	}

	/// <summary>
	/// When the manager is busy this only logs, and the connection is still queued. The returned id
	/// is the connection's hash code, which getConnection matches across all three lists.
	/// </summary>
	public int addConnection(string url, Dictionary<string, string> postData)
	{
		if (State != ConnectionState.Idle)
			Debug.LogError("Cannot add connections while the manager is busy.");

		HttpConnection conn = new HttpConnection(url, postData);
		conn.doneCallback = HttpConnectionDone;
		lock (this)
		{
			pendingConnections_.Add(conn);
		}
		return conn.GetHashCode();
	}

	public HttpConnection getConnection(int id)
	{
		foreach(HttpConnection c in activeConnections_)
		{
			if (c != null)
			{
				if (c.GetHashCode() == id)
					return c;
			}
		}

		foreach(HttpConnection c in pendingConnections_)
		{
			if (c != null)
			{
				if (c.GetHashCode() == id)
					return c;
			}
		}

		foreach(HttpConnection c in completedConnections_)
		{
			if (c != null)
			{
				if (c.GetHashCode() == id)
					return c;
			}
		}

		return null;
	}

	/// <summary>
	/// The first call from Idle starts the size pass. With HeadersOnly set, a second call from
	/// WaitForDownload starts the downloads.
	/// </summary>
	public void start()
	{
		lock (this)
		{
			if (State == ConnectionState.WaitForDownload)
			{
				State = ConnectionState.Downloading;
				makeActive(true);
			}
			else
			{
				// With nothing queued, or while already running, this does nothing.
				if (pendingConnections_.Count == 0 || State != ConnectionState.Idle)
					return;

				for(int i = 0; i < activeConnections_.Length; ++i)
					activeConnections_[i] = null;

				completedConnections_.Clear();

				State = ConnectionState.Info;
				makeActive(true);
			}
		}
	}

	/// <summary>
	/// Only acts while Downloading. Pending connections move straight to completed, and the state
	/// becomes Aborted once the last active one reports back.
	/// </summary>
	public void stop()
	{
		lock (this)
		{
			if (State != ConnectionState.Downloading)
				return;

			State = ConnectionState.Aborting;

			foreach(HttpConnection conn in activeConnections_)
			{
				if (conn != null)
					conn.stop();
			}

			foreach(HttpConnection conn in pendingConnections_)
			{
				conn.stop();
				completedConnections_.Add(conn);
			}

			pendingConnections_.Clear();
		}
	}

	// Returns the number of connections made active
	private int makeActive(bool fill)
	{
		// With fill set, a connection starts in every empty slot; otherwise at most one starts.
		// Returns how many were started.
		int activeCount = 0;
		lock (this)
		{
			for(int i = 0; i < activeConnections_.Length; ++i)
			{
				if (activeConnections_[i] == null && pendingConnections_.Count > 0)
				{
					// Successful size checks are appended back to the pending queue, so a front
					// entry in Headers means every pending connection has had its HEAD pass.
					if (State == ConnectionState.Info && pendingConnections_[0].State == HttpConnection.ConnectionState.Headers)
					{
						// Do not start content info requests before the pending connections have info yet because
						// we may delete one and do that work for nothing.
						continue;
					}

					activeConnections_[i] = pendingConnections_[0];
					pendingConnections_.RemoveAt(0);

					if (State == ConnectionState.Info)
						activeConnections_[i].startContentLength();
					else
						activeConnections_[i].start();

					activeCount++;

					if (!fill)
						break;
				}
			}
		}

		return activeCount;
	}

	/// <summary>
	/// Runs on the finishing connection's callback thread. lock(this) serialises it with start,
	/// stop and the getters.
	/// </summary>
	private void	HttpConnectionDone(HttpConnection connection)
	{
		lock (this)
		{
			switch(State)
			{
				case ConnectionState.Info:
				{
					// When connections complete in the pending state, we
					// need to check to see if the connection has the information needed
					// to move the connection manager into downloading mode

					int c = 0;

					// A connection with a size rejoins the back of the pending queue for the
					// download phase. A failed one is finished for good.
					if (connection.Error == HttpConnection.ConnectionError.None)
					{
						pendingConnections_.Add(connection);
					}
					else
					{
						Debug.Log("Dead with error: " + connection.Error);
						completedConnections_.Add(connection);
					}

					// Determine if there are any still active connections and
					// find the one that matches the calling connection and
					// clear it out

					for (int i = 0; i < activeConnections_.Length; ++i)
					{
						if (activeConnections_[i] == connection)
						{
							activeConnections_[i] = null;
						}
						else if (activeConnections_[i] != null)
						{
							c++;
						}
					}

					// No pending connections left means there is nothing to download
					if(pendingConnections_.Count == 0 && c == 0)
					{
						// Every size check failed, so nothing remains to download.
						State = ConnectionState.FinishedWithErrors;
					}

					else if (c == 0 && pendingConnections_[0].State == HttpConnection.ConnectionState.Headers)
					{
						// Reached when no other HEAD request is running and every pending
						// connection has its size.
						if (HeadersOnly)
						{
							// wait for further information before we proceed
							State = ConnectionState.WaitForDownload;
						}
						else
						{
							State = ConnectionState.Downloading;
							makeActive(true);
						}
					}
					else
					{
						// Other size checks are still running, so the freed slot gets one more.
						makeActive(false);
					}

					// In this phase doneCallback hears only about failures.
					if (connection.Error != HttpConnection.ConnectionError.None && doneCallback != null)
					{
						doneCallback(connection);
					}
				}
				break;
			
				case ConnectionState.Downloading:
				{
					// When connections run complete in the downloading state, we
					// make another request since we obviously have more data
					// left in the stream and our last request terminated

					completedConnections_.Add(connection);

					int c = 0;

					// Determine if there are any still active connections and
					// find the one that matches the calling connection and
					// clear it out. Count any remaining connections as active.

					for (int i = 0; i < activeConnections_.Length; ++i)
					{
						if (activeConnections_[i] == connection)
						{
							activeConnections_[i] = null;
						}
						else if (activeConnections_[i] != null)
						{
							c++;
						}
					}

					// c counts the connections still running plus the one just started. Zero means
					// the queue is drained.
					c += makeActive(false);

					// If count is still zero after not finding the active connection and trying
					// to make another active, this means we're finished completely. If there's still
					// active connections we don't want to do anything.
					if (c == 0)
					{
						State = ConnectionState.Finished;

						// Any failed connection, including failed size checks, turns the result
						// into FinishedWithErrors.
						foreach(HttpConnection conn in completedConnections_)
						{
							if (conn.Error != HttpConnection.ConnectionError.None)
							{
								State = ConnectionState.FinishedWithErrors;
							}
						}

					}
					else if (connection.Error != HttpConnection.ConnectionError.None && StopOnError && State == ConnectionState.Downloading)
					{
						// With StopOnError set, queued downloads never start: they are stopped and
						// counted as completed, while the running ones finish.
						foreach(HttpConnection conn in pendingConnections_)
						{
							conn.stop();
							completedConnections_.Add(conn);
						}

						pendingConnections_.Clear();
					}

					if (doneCallback != null)
					{
						doneCallback(connection);
					}
				}
				break;

				case ConnectionState.Aborting:
				{
					// If we're in the aborting state, we've already went through and aborted all the connections and
					// moved pending to completed, so all we do is clean up
					completedConnections_.Add(connection);

					// Make a final clean sweep to remove all active connections
					int c = 0;

					for (int i = 0; i < activeConnections_.Length; ++i)
					{
						// Counts the slots that are empty once this connection is removed. All
						// empty means every aborted request has reported back.
						if (activeConnections_[i] == connection || activeConnections_[i] == null)
						{
							activeConnections_[i] = null;
							c++;
						}
					}

					if (c == activeConnections_.Length)
					{
						State = ConnectionState.Aborted;
					}

					if (doneCallback != null)
					{
						doneCallback(connection);
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether we should only request the headers
	/// on the calling of Start() or if we should immediately continue downloading
	/// all content of all the connections.
	/// </summary>
	/// <value><c>true</c> if headers only; otherwise, <c>false</c>.</value>
	public bool HeadersOnly { get; set; }

	/// <summary>
	/// Gets the max connections used by this connection manager.
	/// </summary>
	/// <value>The max connections.</value>
	public int MaxConnections { get; private set; }

	/// <summary>
	/// Gets the state of the connection manager.
	/// </summary>
	/// <value>The state.</value>
	public ConnectionState State { get; private set; }

	/// <summary>
	/// Get or sets a value indicating if the connection state should immediately
	/// finish if there is an error with one of the connections.
	/// </summary>
	/// <value><c>true</c> if stop on error; otherwise, <c>false</c>.</value>
	public bool StopOnError { get; set; }

	public int ActiveConnections
	{
		get 
		{
			int c = 0;
			lock (this)
			{
				foreach(HttpConnection conn in activeConnections_)
				{
					if (conn != null)
						c++;
				}
			}
			return c;
		}
	}

	public int PendingConnections
	{
		get 
		{
			lock (this)
			{
				return pendingConnections_.Count;
			}
		}
	}

	public int CompletedConnections
	{
		get 
		{
			lock (this)
			{
				return completedConnections_.Count;
			}
		}
	}

	/// <summary>
	/// Each count takes the lock separately, so the sum may mix moments.
	/// </summary>
	public int TotalConnection
	{
		get
		{
			return ActiveConnections + PendingConnections + CompletedConnections;
		}
	}

	/// <summary>
	/// Example: sizes 1000 and 3000 with 500 bytes read give 500 / 4000 = 0.125. With no known
	/// content it reports 1.
	/// </summary>
	public float PercentDone
	{
		get
		{
			long n = 0;
			
			lock (this)
			{
				foreach(HttpConnection conn in activeConnections_)
				{
					if (conn != null && conn.ContentLength != 0)
					{
						n += conn.ReadLength;
					}
				}
				
				foreach(HttpConnection conn in pendingConnections_)
				{
					if (conn.ContentLength != 0)
					{
						n += conn.ReadLength;
					}
				}
				
				foreach(HttpConnection conn in completedConnections_)
				{
					if (conn.ContentLength != 0)
					{
						n += conn.ReadLength;
					}
				}

				return (TotalContent == 0) ? 1f : (float)n / (float)TotalContent;
			}
		}
	}

	public long TotalContent
	{
		get
		{
			lock (this)
			{
				long n = 0;
				foreach(HttpConnection conn in activeConnections_)
				{
					if (conn != null)
					{
						n += conn.ContentLength;
					}
				}
			
				foreach(HttpConnection conn in pendingConnections_)
				{
					if (conn != null)
					{
						n += conn.ContentLength;
					}
				}
			
				foreach(HttpConnection conn in completedConnections_)
				{
					if (conn != null)
					{
						n += conn.ContentLength;
					}
				}

				return n;
			}
		}
	}
}
