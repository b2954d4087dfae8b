/*
 * Forwards game metrics calls from Unity C# to static methods of a Java metrics class on Android,
 * using JNI. Each public static method hands its arguments to one private wrapper. The exception
 * is the params overload of LogEvent, which pairs up its strings into a dictionary and then goes
 * through the dictionary overload. On every call, each wrapper looks up the Java class and the
 * static method by name and JNI signature, turns C# strings into Java strings, invokes the method,
 * and deletes the local references it created. No state is kept on the C# side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace metrics
{
	/// <summary>
	/// A static bridge to the Java class com.rentalia.metrics.SOLVEDEXMetrics. Every call looks the
	/// class and method up again, then frees its local references.
	/// </summary>
	public class SOLVEDEXMetrics
	{
		// public 

		public SOLVEDEXMetrics()
		{
		}
		
		/// <summary>
		/// Passes the two strings together with the Android application Context; the parameterless
		/// Init passes only the Context.
		/// </summary>
		public static void Init(string gameName, string gameKey)
		{
			metrics_init(gameName, gameKey);
		}
		
		public static void Init()
		{
			metrics_initNoParam();
		}
		
		public static void LogEvent(string eventID)
		{			
			metrics_logEventNoParam(eventID);
		}
		
		public static void LogEvent(string eventID, string key, string value)
		{
			metrics_logEventOneParam(eventID, key, value);
		}
		
		public static void LogEvent(string eventID, Dictionary<string, string> kvPairs)
		{			
			metrics_logEventManyParam(eventID, kvPairs);
		}
		
		/// <summary>
		/// Strings are read as key, value, key, value. An odd count is logged as an error and
		/// nothing is sent. An empty list is not rejected: it sends the event with an empty map
		/// through the dictionary overload.
		/// </summary>
		public static void LogEvent(string eventID, params string[] kvp)
		{
			if (kvp.Length > 0 && (kvp.Length% 2) != 0)
			{
				Debug.LogErrorFormat("Failed to send metric {0} because key/values were out of sync: {1}", eventID, kvp.Length);
				return;
			}
			
			Dictionary<string, string> kvPairs = new Dictionary<string, string>();
			for (int i = 0; i < kvp.Length; i += 2)
			{
				// A repeated key overwrites the earlier value, so ("a","1","a","2") sends the
				// single entry a=2.
				kvPairs[kvp[i]] = kvp[i + 1];
			}
			// Given a Dictionary argument, this resolves to the dictionary overload, not back to
			// this params overload.
			LogEvent(eventID, kvPairs);
		}
		
		public static void SetDefaultEventData(string key, string value)
		{
			metrics_setDefaultEventData(key, value);
		}

		public static void SetDebugLogging(bool enableLogging)
		{
			metrics_setDebugLogging(enableLogging);
		}

		public static void SetUserConsent(bool consent)
		{
			metrics_setUserConsent(consent);
		}
		
		public static void Flush()
		{
			metrics_flush();
		}

		
		
		// jni wrappers
		
		private static void metrics_init(string gameName, string gameKey)
		{		    
		    // The class is found by its slash-separated JNI name, and a second local reference to
		    // it is made. Both references are deleted once the call returns.
		    IntPtr m_class = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");;
			IntPtr m_object =  AndroidJNI.NewLocalRef(m_class);

			// The signature selects the Java init overload that takes a Context and two Strings.
			IntPtr method_init = AndroidJNI.GetStaticMethodID(m_object, "init", "(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;)V");
			
			AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		    //获取Context
		    AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			// The application Context, not the activity itself, is what gets passed to Java.
			AndroidJavaObject applicationContext = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
			
			jvalue[] args = new jvalue[3];
			// Only the two strings made with NewStringUTF are deleted below. The Context pointer
			// comes from GetRawObject and is not one of the local references created here.
			args[0].l = applicationContext.GetRawObject();
			args[1].l = AndroidJNI.NewStringUTF(gameName);
			args[2].l = AndroidJNI.NewStringUTF(gameKey);

			AndroidJNI.CallStaticVoidMethod (m_object, method_init, args);
			
			AndroidJNI.DeleteLocalRef(args[1].l);
			AndroidJNI.DeleteLocalRef(args[2].l);
			AndroidJNI.DeleteLocalRef(m_class);
			AndroidJNI.DeleteLocalRef(m_object);
		}
		
		private static void metrics_initNoParam()
		{		    
		    IntPtr m_class = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");;
			IntPtr m_object =  AndroidJNI.NewLocalRef(m_class);

			// The signature selects the Java init overload that takes only a Context.
			IntPtr method_init = AndroidJNI.GetStaticMethodID(m_object, "init", "(Landroid/content/Context;)V");
			
			AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		    //获取Context
		    AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject applicationContext = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
			
			jvalue[] args = new jvalue[1];
			args[0].l = applicationContext.GetRawObject();

			AndroidJNI.CallStaticVoidMethod (m_object, method_init, args);
			
			AndroidJNI.DeleteLocalRef(m_class);
			AndroidJNI.DeleteLocalRef(m_object);
		}


		/// <summary>
		/// Sends an event with just its ID; the Java String is deleted right after the call.
		/// </summary>
		private static void metrics_logEventNoParam(string eventID)
		{		    
		    IntPtr m_class = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
			IntPtr m_object =  AndroidJNI.NewLocalRef(m_class);

			IntPtr method_logEvent = AndroidJNI.GetStaticMethodID(m_object, "logEvent", "(Ljava/lang/String;)V");
			jvalue[] args = new jvalue[1];
			args[0].l = AndroidJNI.NewStringUTF(eventID);

			AndroidJNI.CallStaticVoidMethod (m_object, method_logEvent, args);
			AndroidJNI.DeleteLocalRef(args[0].l);
			AndroidJNI.DeleteLocalRef(m_class);
			AndroidJNI.DeleteLocalRef(m_object);
		}
		
		private static void metrics_logEventOneParam(string eventID, string key, string value)
		{		    
		    IntPtr m_class = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
			IntPtr m_object =  AndroidJNI.NewLocalRef(m_class);

			// The signature selects the three-String logEvent overload: event ID, key, value.
			IntPtr method_logEvent = AndroidJNI.GetStaticMethodID(m_object, "logEvent", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
			jvalue[] args = new jvalue[3];
			args[0].l = AndroidJNI.NewStringUTF(eventID);
			args[1].l = AndroidJNI.NewStringUTF(key);
			args[2].l = AndroidJNI.NewStringUTF(value);

			AndroidJNI.CallStaticVoidMethod (m_object, method_logEvent, args);
			AndroidJNI.DeleteLocalRef(args[0].l);
			AndroidJNI.DeleteLocalRef(args[1].l);
			AndroidJNI.DeleteLocalRef(args[2].l);
			AndroidJNI.DeleteLocalRef(m_class);
			AndroidJNI.DeleteLocalRef(m_object);
		}
		
		/// <summary>
		/// Builds a java.util.HashMap with its no-argument constructor and fills it with put, one
		/// entry per dictionary pair, before looking up the metrics class.
		/// </summary>
		private static void metrics_logEventManyParam(string eventID, Dictionary<string, string> kvPairs)
		{
			// Create a Java HashMap
			IntPtr mapClass = AndroidJNI.FindClass("java/util/HashMap");
			IntPtr mapInitID = AndroidJNI.GetMethodID(mapClass, "<init>", "()V");
			IntPtr javaMap = AndroidJNI.NewObject(mapClass, mapInitID, new jvalue[0]);
			IntPtr mapPutID = AndroidJNI.GetMethodID(mapClass, "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
			
			foreach (KeyValuePair<string, string> pair in kvPairs)
			{
				jvalue[] args = new jvalue[2];
				args[0].l = AndroidJNI.NewStringUTF(pair.Key);
				args[1].l = AndroidJNI.NewStringUTF(pair.Value);
				// put returns the previous value for the key, and that result is ignored here.
				AndroidJNI.CallObjectMethod(javaMap, mapPutID, args);
			    // Each key and value string is deleted inside the loop, so local references do not
			    // pile up as the number of pairs grows.
			    AndroidJNI.DeleteLocalRef(args[0].l);
			    AndroidJNI.DeleteLocalRef(args[1].l);
			}
			
			IntPtr m_class = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
			IntPtr m_object =  AndroidJNI.NewLocalRef(m_class);

			// The Map-typed signature lets the HashMap built above be passed as the second
			// argument.
			IntPtr mtd_logEvent = AndroidJNI.GetStaticMethodID(m_object, "logEvent", "(Ljava/lang/String;Ljava/util/Map;)V");
			jvalue[] args2 = new jvalue[2];
			args2[0].l = AndroidJNI.NewStringUTF(eventID);
			args2[1].l = javaMap;

			AndroidJNI.CallStaticVoidMethod (m_object, mtd_logEvent, args2);
			AndroidJNI.DeleteLocalRef(args2[0].l);
			AndroidJNI.DeleteLocalRef(m_class);
			AndroidJNI.DeleteLocalRef(m_object);
			// The map and its class are deleted only after the Java call has returned, because
			// Java reads the map during that call.
			AndroidJNI.DeleteLocalRef(mapClass);
			AndroidJNI.DeleteLocalRef(javaMap);
		}
		
		/// <summary>
		/// Sends one key and value to the Java setDefaultEventData method.
		/// </summary>
		private static void metrics_setDefaultEventData(string key, string value)
		{
			IntPtr m_class = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
			IntPtr m_object =  AndroidJNI.NewLocalRef(m_class);

			// The signature takes two Strings, so only the first two jvalue slots are filled.
			IntPtr mtd_setDefaultEventData = AndroidJNI.GetStaticMethodID(m_object, "setDefaultEventData", "(Ljava/lang/String;Ljava/lang/String;)V");
			jvalue[] args = new jvalue[3];
			args[0].l = AndroidJNI.NewStringUTF(key);
			args[1].l = AndroidJNI.NewStringUTF(value);

			AndroidJNI.CallStaticVoidMethod (m_object, mtd_setDefaultEventData, args);
			AndroidJNI.DeleteLocalRef(args[0].l);
			AndroidJNI.DeleteLocalRef(args[1].l);
			AndroidJNI.DeleteLocalRef(m_class);
			AndroidJNI.DeleteLocalRef(m_object);
		}

		private static void metrics_setDebugLogging(bool enableLogging)
		{
			IntPtr m_class = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
			IntPtr m_object =  AndroidJNI.NewLocalRef(m_class);

			IntPtr mtd_setDebugLogging = AndroidJNI.GetStaticMethodID(m_object, "setDebugLogging", "(Z)V");
			jvalue[] args = new jvalue[1];
			// A bool goes in the z field of jvalue, matching the Z in the signature; no local
			// reference is created for it.
			args[0].z = enableLogging;
			AndroidJNI.CallStaticVoidMethod (m_object, mtd_setDebugLogging, args);
			AndroidJNI.DeleteLocalRef(m_class);
			AndroidJNI.DeleteLocalRef(m_object);
		}
		
		private static void metrics_setUserConsent(bool consent)
		{
			IntPtr m_class = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
			IntPtr m_object =  AndroidJNI.NewLocalRef(m_class);

			// Same pattern as setDebugLogging: one boolean passed through the z field.
			IntPtr mtd_setUserConsent = AndroidJNI.GetStaticMethodID(m_object, "setUserConsent", "(Z)V");
			jvalue[] args = new jvalue[1];
			args[0].z = consent;
			AndroidJNI.CallStaticVoidMethod (m_object, mtd_setUserConsent, args);
			AndroidJNI.DeleteLocalRef(m_class);
			AndroidJNI.DeleteLocalRef(m_object);
		}
		
		private static void metrics_flush()
		{
			IntPtr m_class = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
			IntPtr m_object =  AndroidJNI.NewLocalRef(m_class);

			// The flush signature takes no arguments, so nothing is written into the jvalue array.
			IntPtr mtd_flush = AndroidJNI.GetStaticMethodID(m_object, "flush", "()V");

			jvalue[] args = new jvalue[1];
			AndroidJNI.CallStaticVoidMethod (m_object, mtd_flush, args);
			AndroidJNI.DeleteLocalRef(m_class);
			AndroidJNI.DeleteLocalRef(m_object);
		}
	}
}
