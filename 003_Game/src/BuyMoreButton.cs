/*
 * Press handler that receives NGUI press events and performs no action.
 */
using UnityEngine;

using UnityCommon.Singleton;
using Game;

public class BuyMoreButton : MonoBehaviour {
    
    void OnPress(bool isDown) {
    }
}
