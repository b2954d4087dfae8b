/*
 * Wraps static methods of a Java class so C# code can queue, start, poll, read and remove web
 * requests by a long id. Each method creates an AndroidJavaClass for that class, makes one static
 * call and disposes it. addRequest returns the id that the other methods take. For a negative id
 * the other methods make no Java call and return a fixed result instead: nothing, true for done, 0
 * for status and empty strings for data and headers.
 */
using UnityEngine;

public static class SOLVEDEXWeb
{
	/// <summary>
	/// Each optional argument goes into a one-element object array only when it is non-null and
	/// non-empty, so a null array and an empty array both reach Java as null. Element 0 of each
	/// wrapper is what gets passed.
	/// </summary>
	public static long addRequest(string requestType, string address, byte[] postData, string[]headerNames, string[]headerValues) 
	{
		object[] headerArray1 = new object[1];
		if (headerNames != null && headerNames.Length > 0)
			headerArray1[0] = (object)headerNames;
		object[] headerArray2 = new object[1];
		if (headerValues != null && headerValues.Length > 0)
			headerArray2[0] = (object)headerValues;
		object[] postDataArray = new object[1];
		if (postData != null && postData.Length > 0)
			postDataArray[0] = (object)postData;
	
		AndroidJavaClass jc = new AndroidJavaClass ("com.rentalia.SOLVEDEXWeb");

        long result = jc.CallStatic<long>("addRequest", requestType, address, postDataArray[0], headerArray1[0], headerArray2[0]);

        jc.Dispose ();
        return result;
	}

	public static void addHeader(long id, string name, string value) 
	{
	}

	public static void startRequest(long id) 
	{
        if (id < 0)
            return;

        AndroidJavaClass jc = new AndroidJavaClass ("com.rentalia.SOLVEDEXWeb");
        jc.CallStatic("startRequest", id);

        jc.Dispose ();
	}

	/// <summary>
	/// Frees the Java-side state for this id; the controller calls it for long-finished requests
	/// and on its own destroy.
	/// </summary>
	public static void removeRequest(long id) 
	{
        if (id < 0)
            return;

        AndroidJavaClass jc = new AndroidJavaClass ("com.rentalia.SOLVEDEXWeb");
        jc.CallStatic("removeRequest", id);

        jc.Dispose ();
	}

    public static void removeAllFinishedRequests()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.rentalia.SOLVEDEXWeb");
        jc.CallStatic("removeAllFinishedRequests");

        jc.Dispose();
    }

    public static void removeAllRequests()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.rentalia.SOLVEDEXWeb");
        jc.CallStatic("removeAllRequests");

        jc.Dispose();
    }

	///-------------------- v1 wait methods -------------------

	public static bool isRequestDone(long id) 
	{
        // A negative id reports finished without querying Java.
        if (id < 0)
            return true;

        AndroidJavaClass jc = new AndroidJavaClass ("com.rentalia.SOLVEDEXWeb");
        bool result = jc.CallStatic<bool>("isRequestFinished", id);

        jc.Dispose ();
		return result;
	}

	public static long getRequestStatus(long id) 
	{
        if (id < 0)
            return 0;

        AndroidJavaClass jc = new AndroidJavaClass ("com.rentalia.SOLVEDEXWeb");
        // Maps to the Java method getRequestStatusCode; a negative id yields 0.
        long result = jc.CallStatic<long>("getRequestStatusCode", id);

        jc.Dispose ();
		return result;
	}
    
	public static string getRequestData(long id) 
	{
		if (id < 0)
            return string.Empty;

        AndroidJavaClass jc = new AndroidJavaClass ("com.rentalia.SOLVEDEXWeb");
        string result = jc.CallStatic<string>("getRequestData", id);

        jc.Dispose ();
		return result;
	}

	public static string getRequestHeader(long id, string name) 
	{
		if (id < 0)
            return string.Empty;

        AndroidJavaClass jc = new AndroidJavaClass ("com.rentalia.SOLVEDEXWeb");
        string result = jc.CallStatic<string>("getRequestHeader", id, name);

        jc.Dispose ();
        return result;
	}
}
