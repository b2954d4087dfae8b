using UnityEngine;

/// <summary>
/// A crystal (hidden object) lying on the island. Tapping it collects it through the player's
/// HiddenObjectState, which gives the reward and removes the crystal.
/// </summary>
public class UIHiddenObject : MonoBehaviour
{
    public Game.HiddenObject HiddenObjInstance;

    // The spawner structure the crystal came from.
    public Game.Structure spawningStructure;

    /// <summary>
    /// True when the crystal was collected.
    /// </summary>
    public bool Collect()
    {
        if (HiddenObjInstance == null)
        {
            return false;
        }

        Game.GameServerState state = Game.GameServerState.Instance;
        return state.getPlayerHiddenObjectState().CollectCrystal(HiddenObjInstance, state.getTime(), spawningStructure);
    }

    private void OnClick()
    {
        Collect();
    }
}
