using Game;
using Game.Shared;
using Game.Shared.PushNotifications;
using Game.Shared.Command;
using Game.Shared.Messaging;
using Game.Shared.Admin;
using Game.Shared.Social;

using RestKitInterLayer;
using RestKitInterLayer.Backend;


using UnityEngine;
using UnityCommon;

/// <summary>
/// Unity component that passes Awake and each frame's Update on to GameServerState.
/// </summary>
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
