/*
 * Shows one bulletin news row. Init copies the title and description, shows the unread marker for
 * unviewed entries and picks an icon. The icon is loaded from a local file for native ads, or
 * looked up in iconMappings by key otherwise. Clicking marks the entry seen both locally and in
 * the server state, and opens the native ad's news flash.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using AdvancedInspector;
using Game;

public class BulletinEntryScript : MonoBehaviour {
    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UITexture icon;
    public UI2DSprite notificationIcon;
    
    [Serializable]
    public class SpriteDictionary : UDictionary<string, AlphaSprite> { }
    
    // Have this key package.subpackage.ClassName
    [Inspect]
    public SpriteDictionary iconMappings;
    
    BulletinNews.NewsEntry entry;
    
    int index;
    
    public BulletinNews.NewsEntry getData() {
        return entry;
    }
    
    void OnClick() {
        entryPressed();
    }
    
    public void Init(BulletinNews.NewsEntry entryData, MonoBehaviour act) {
        titleLabel.text = entryData.title;
        descriptionLabel.text = entryData.description;
        entry = entryData;
        notificationIcon.gameObject.SetActive(!entryData.Viewed);
        
        
        if (entryData.icon != null && entryData.icon != string.Empty) {
            if (entryData.nativeAd != null) {
                // The coroutine runs on the passed MonoBehaviour rather than on this row, so it
                // keeps running when the list deactivates the row right after Init.
                act.StartCoroutine(LoadImage(icon, entryData.icon));
            }
            else if (iconMappings.ContainsKey(entryData.icon)) {
                icon.mainTexture  = iconMappings[entryData.icon].sprite.texture;
            
            } else {
                Debug.Log("Told to show icon = " + entryData.icon + "  but that isn't a key in our icon dictionary " + iconMappings.Count + " ,  " + iconMappings.Keys.ToString()); 
            }
        } 
        entry = entryData;

    }

    IEnumerator LoadImage(UITexture image, string filename) {
        WWW www = null;
        if (!String.IsNullOrEmpty(filename)) {
            // The name is treated as a local file path; a null or empty name logs an error and
            // leaves the texture unchanged.
            filename = "file://" + filename;
            www = new WWW(filename);
        } else {
            Debug.LogError("Error: IsNullOrEmpty() " + filename);
        }

        if (www != null) {
            yield return www;
            Debug.Log("Image downloaded: " + filename);

            image.mainTexture = www.texture;
        } else  {
            Debug.LogError("Error: Failed to download image " + filename);
        }

    }
    
    
    public void entryPressed() {
        entry.viewed = true;
        notificationIcon.gameObject.SetActive(false);
        // Marks the id as seen in the shared bulletin news state as well as on this entry.
        GameServerState.Instance.getBulletinNews().addSeenNewsId(entry.id);
        if (entry.nativeAd != null) {
            ads.UnityAdManager.ShowNewsFlashById("news_list", entry.nativeAd.id);
        }
    }
}
