using UnityEngine;
using System.Collections;


/// <summary>
/// do all app initialization here
/// </summary>
#pragma warning disable 0067
public class GameStateStartUp : MonoBehaviour {
	
	// Use this for initialization
	IEnumerator Start () 
	{
		// Social services are set up before the first purchase tick; both are then pumped every
		// frame in Update.
		SOLVEDEXSocial.init(this);
		IAPHandler.Instance.Tick();
		Debug.Log("START UP TEST!!!!!");
		yield break;
	}
	
	// Update is called once per frame
	void Update () 
	{
		//check social events
		SOLVEDEXSocial.update();
		IAPHandler.Instance.Tick();

	}
	
}
