/*
 * Draws a debug IMGUI row of toggle buttons, one per named entry in enablers. Each button flips
 * its entry's flag and sets every listed GameObject active or inactive to match.
 */
using UnityEngine;
using System;
using UnityCommon.Util;
using System.Collections.Generic;

public class RenderQuality : MonoBehaviour
{
    [Serializable]
    public class GameObjectLookup : UDictionary<string, GameObjectEnable> { }

    [Serializable]
    public class GameObjectEnable
    {
        public bool enabled = true;
        public List<GameObject> gameObjects = new List<GameObject>();
    }

    public GameObjectLookup enablers = new GameObjectLookup();

    void OnGUI()
    {
        // Buttons are a sixth of the screen wide and a tenth tall, so six fit per row before
        // wrapping; on a 1920 wide screen each is 320, and the seventh starts a new row.
        int width = Screen.width / 6;
        int height = Screen.height / 10;
        int currentWidth = 0;
        int currentHeight = 0;
        foreach (var enabler in enablers)
        {
            if (currentWidth + width > Screen.width)
            {
                //move to next row
                currentWidth = 0;
                currentHeight += height;
            }

            if (GUI.Button(new Rect(currentWidth, currentHeight, width, height), string.Format("{0}: {1}", enabler.Key, enabler.Value.enabled)))
            {
                // The flag flips first, so every object in the entry receives the new state.
                enabler.Value.enabled = !enabler.Value.enabled;
                foreach (GameObject go in enabler.Value.gameObjects)
                {
                    go.SetActive(enabler.Value.enabled);
                }
            }
            currentWidth += width;
        }
    }
}
