/*
 * Provides static calls for logging named events, optionally with string parameters, and for
 * setting user age, gender and identifier. Every method body, public and private, is empty, so
 * each call returns without effect.
 */
using System.Collections.Generic;

public class SOLVEDEXFlurry
{
	public static void LogEvent(string eventName, bool isTimed)
	{
	}

	/// <summary>
	/// Parameters arrive as a string-to-string dictionary, and since nothing reads it, a null
	/// dictionary is accepted.
	/// </summary>
	public static void LogEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
	}

	public static void EndTimedEvent(string eventName, Dictionary<string, string> parameters)
	{
	}

	public static void SetAge(int age)
	{
	}

	public static void SetGender(string gender)
	{
	}

	public static void SetUserId(string userId)
	{
	}

	private static void logEvent(string eventName, bool isTimed)
	{
	}

	private static void logEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
	}

	private static void endTimedEvent(string eventName, Dictionary<string, string> parameters)
	{
	}

	private static void setAge(int age)
	{
	}

	private static void setGender(string gender)
	{
	}

	private static void setUserId(string userId)
	{
	}
}
