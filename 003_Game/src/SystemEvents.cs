using UnityEngine;
using Game;


public class SystemEvents : MonoBehaviour {


    /// <summary>
    /// Handles the focus change
    /// </summary>
    /// <param name="focusStatus">If set to <c>true</c> [focus status].</param>
    void OnApplicationFocus(bool focusStatus)
	{
        if(focusStatus == false)
        {
        }
	}

	/// <summary>
	/// Forcing save when user quits the program
	/// </summary>
	void OnApplicationQuit()
    {
        // Quitting gives no later chance to persist, so the full game state is saved here.
        GameServerState.Instance.saveState();
	}
}
