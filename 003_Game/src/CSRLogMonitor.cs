/*
 * Keeps a rolling in-memory history of Unity log messages that can be exported as JSON. Initialize
 * creates the queue and subscribes to Unity's log callback. It must run before logging is captured
 * or toJson is called, and repeated calls do nothing. Each message is merged into the newest entry
 * when its type, text and stack all match. Otherwise it becomes a new entry, and exceptions are
 * also sent as a metric event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using javax.json;
using System;
using UnityCommon.Singleton;
using Game.Shared;

public static class CSRLogMonitor
{

	private const int MAX_LOGS = 100;

	private class Log
	{
		public LogType type;
		public string condition;
		public string stack;
		public int count = 1;
		public List<DateTime> time = new List<DateTime> { DateTime.UtcNow };
	}

	private static Queue<Log> logs;
	private static Log lastLog;

	public static void Initialize()
	{
		if (logs == null)
		{
			logs = new Queue<Log>();
			lastLog = null;

			Application.logMessageReceived += Application_logMessageReceived;
		}
	}

	private static void Application_logMessageReceived(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Exception)
		{
			Game.GameServerState.SendMetricEvent("client_exception", "time", UnityCommon.Util.Utils.TimeSinceEpoch(DateTime.UtcNow).ToString(),
				"condition", condition, "stack", stackTrace);
		}

		// Only consecutive repeats collapse: messages A, A, B, A give three entries with counts 2,
		// 1 and 1.
		if (lastLog != null && lastLog.type == type && lastLog.condition.Equals(condition) && lastLog.stack.Equals(stackTrace))
		{
			lastLog.count++;
			lastLog.time.Add(DateTime.UtcNow);
		}
		else
		{
			logs.Enqueue(lastLog = new Log()
			{
				type = type,
				condition = condition,
				stack = stackTrace
			});
		}

		// Once a new entry makes the count 101, the oldest entry is dropped, so the history holds
		// at most 100 entries.
		while (logs.Count > MAX_LOGS && logs.Count > 0)
			logs.Dequeue();
	}

	public static JsonObject toJson()
	{
		JsonObjectBuilder json = Game.Shared.GameServerStateBase.getJsonFactory().createObjectBuilder();
		JsonArrayBuilder jsonLogs = Game.Shared.GameServerStateBase.getJsonFactory().createArrayBuilder();
		foreach (Log log in logs)
		{
			JsonObjectBuilder jsonLog = Game.Shared.GameServerStateBase.getJsonFactory().createObjectBuilder();
			jsonLog.add("type", log.type.ToString());
			jsonLog.add("condition", log.condition);
			jsonLog.add("stack", log.stack);
			jsonLog.add("count", log.count);

			JsonArrayBuilder jsonTimes = Game.Shared.GameServerStateBase.getJsonFactory().createArrayBuilder();
			// One timestamp is written per occurrence, so this array's length equals the entry's
			// count.
			for (int t = 0; t < log.time.Count; t++)
				jsonTimes.add(UnityCommon.Util.Utils.TimeSinceEpoch(log.time[t]));

			jsonLog.add("time", jsonTimes);
			jsonLogs.add(jsonLog);
		}

		json.add("logs", jsonLogs);
		return json.build();
	}
}
