/*
 * On start, sends the seconds since the level loaded to the native library, then asks that library
 * for an integer and logs it.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class SOLVEDEXNativeTest : MonoBehaviour {
	
	[DllImport("SOLVEDEXNative")]
	private static extern void SetTimeFromUnity(float t);
	
	[DllImport("SOLVEDEXNative")]
	private static extern int GetTestValue();
	
	void Start () {
		SetTimeFromUnity(Time.timeSinceLevelLoad);
		
		SOLVEDEXDebug.Log("Got the value:" + GetTestValue());
	}
}
