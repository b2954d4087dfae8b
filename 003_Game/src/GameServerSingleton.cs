/*
 * Unity component that forwards its Awake and Update calls to the GameServerState singleton's
 * awake and update.
 */
using Game;
using Game.Shared;
using Game.Shared.Command;
using Game.Shared.Admin;



using UnityEngine;
using UnityCommon;

class GameServerSingleton : MonoBehaviour
{
    public void Awake()
    {
        GameServerState.Instance.awake();
    }

    public void Update()
    {
        GameServerState.Instance.update();
    }
}
