/*
 * Calls ResetHelper.Reset once a set number of seconds of server time have passed since this
 * component was enabled.
 */
using Game.Shared;
using Sirenix.OdinInspector;
using UnityEngine;

public class HandleTimeout : MonoBehaviour
{
    [ShowInInspector] public float secondsUntilTimeout;
    private Game.Shared.ServerTime startTime;

    void OnEnable()
    {
        // Each re-enable restarts the countdown from the current server time.
        startTime = Game.GameServerState.Instance.getTime();
    }

    // Update is called once per frame
    void Update()
    {
        // Once the limit is reached, this stays true, so the reset call repeats every frame while
        // the component remains enabled.
        if (startTime.elapsedSeconds(Game.GameServerState.Instance.getTime()) >= secondsUntilTimeout)
        {
            ResetHelper.Reset("Empty", "MainGame", null); 
        }
    }
}
