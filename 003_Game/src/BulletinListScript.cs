/*
 * Fills a scrollable UIGrid with bulletin news rows from the server's news list, as a coroutine.
 * Row objects are pooled under entityPool: dismissing moves them back there, and retrieving reuses
 * the first pooled child before instantiating the prefab. entryLookup maps each shown id to its
 * row, so an id already present is not added twice. DisplayNewsList rebuilds the lookup from
 * scratch by first dismissing every row.
 */
using UnityEngine;
using UnityCommon;
using System.Collections;
using System.Collections.Generic;

using UnityCommon.Singleton;
using Game;
using Game.Shared;

public class BulletinListScript : MonoBehaviour {

    public GameObject listEntryPrefab;
    public GameObject entityPool;
    
    public GameObject loadingSpinner;
    
    public UIGrid grid;
    public UILabel emptyLabel;
    
    Dictionary<string, BulletinEntryScript> entryLookup;

    public bool IsLoading { get; set; }
    
    void Awake() {
        entryLookup = new Dictionary<string, BulletinEntryScript>();
    }
    
    /// <summary>
    /// The returned object stays a pool child until the caller re-parents it to the grid; until
    /// then, the next call would return the same object.
    /// </summary>
    GameObject RetrieveNewsEntry() {
        GameObject go = null;

        if (entityPool.transform.childCount > 0) {
            go = entityPool.transform.GetChild(0).gameObject;
        }
        else {
            go = NGUITools.AddChild(entityPool, listEntryPrefab);
        }
        return go;
    }

    void DismissNewsEntry(GameObject newsEntry) {
        newsEntry.transform.parent = entityPool.transform;
    }

    void DismissAllNewsEntries() {
        // Each pass moves child 0 to the pool, so the count shrinks until the grid is empty.
        while (grid.transform.childCount > 0) {
            GameObject child = grid.transform.GetChild(0).gameObject;
            
            BulletinEntryScript entryData = child.GetComponent<BulletinEntryScript>();
            
            if (entryLookup.ContainsKey(entryData.getData().id)) {
                entryLookup.Remove(entryData.getData().id);
            }
            
            DismissNewsEntry(grid.transform.GetChild(0).gameObject);
        }
    }
    
    public IEnumerator DisplayNewsList() {
        GetComponent<UIScrollView>().ResetPosition();

        loadingSpinner.SetActive(true);
    
        DismissAllNewsEntries();

        // Waits one frame so the spinner can show before the list is built.
        yield return null;

        List<BulletinNews.NewsEntry> newsList = GameServerState.Instance.getBulletinNews().entryList();

        // if we are getting no news entries from the server, manually create an empty list
        if (newsList == null) {
            newsList = new List<BulletinNews.NewsEntry>();
        }

        System.DateTime startTime = System.DateTime.Now;
        for (int i = 0; i < newsList.Count; ++i) {
            if (!entryLookup.ContainsKey(newsList[i].id.ToString())) {
                BulletinEntryScript entry = RetrieveNewsEntry().GetComponent<BulletinEntryScript>();
                entry.Init(newsList[i], this);
                
                entry.GetComponent<UIDragScrollView>().scrollView = GetComponent<UIScrollView>();
                
                entry.transform.parent = grid.transform;
                // Rows stay inactive until every entry is added and the grid repositioned, and
                // then they are all shown together.
                entry.gameObject.SetActive(false);
                
                entryLookup.Add(newsList[i].id.ToString(), entry);
            }
            
            if ((System.DateTime.Now - startTime).TotalMilliseconds >= 16) { // yield once roughly a frame's worth of time (16 ms) has been spent
                yield return null;
                startTime = System.DateTime.Now;
            }
        }
        
        grid.Reposition();
        
        loadingSpinner.SetActive(false);

        // The empty label appears only when no rows were added.
        emptyLabel.gameObject.SetActive(grid.transform.childCount == 0);

        for (int i = 0; i < grid.transform.childCount; ++i) {
            grid.transform.GetChild(i).gameObject.SetActive(true);
        }
        
        GetComponent<UIScrollView>().ResetPosition();

        // Tells the bulletin state that the user has seen the news once the list is visible.
        GameServerState.Instance.getBulletinNews().userSawNews();
        
        yield return null;
    }
}
