/*
 * Tracks the bulletin board's news entries, along with the persisted sets of viewed and deleted
 * ids and the newest timestamp seen. setViewedData restores that saved state and ViewedIdstoJson
 * writes it back, and changes to it mark the game state dirty. The entries are rebuilt from the
 * native ad placement when its image download finishes, after which the static onNewsListLoaded
 * event fires. A null list means nothing is loaded, which is distinct from an empty list.
 */
using System;
using System.Collections.Generic;
using ads;
using Game;
using Game.Shared;
using javax.json;
using UnityEngine;

namespace BulletinNews
{
    public class NewsList
    {
        public const String BULLETIN_PLACEMENT_NAME = "bulletin_board";

        private const String VIEWED_IDS_KEY = "viewed_keys";
        private const String DELETED_IDS_KEY = "deleted_keys";
        private const String PREVIOUS_TIMESTAMP_KEY = "last_timestamp";

        private List<NewsEntry> newsList;
        private bool unseenNews = false;

        public delegate void NewsListLoaded();

        public static event NewsListLoaded onNewsListLoaded;

        private List<String> viewedNewsId = new List<string>();
        private List<String> deletedNewsId = new List<string>();

        /// <summary>
        /// -1 means no timestamp has been stored yet, so any non-negative latest value counts as
        /// newer.
        /// </summary>
        private long previousTimeStamp = -1;

        public NewsList()
        {
            // Subscribing to a static event keeps this instance referenced until destroy removes
            // the handler.
            UnityAdManager.onNewsFlashImageDataDownloadComplete += onimageDataDownloadComplete;
        }

        public void destroy()
        {
            UnityAdManager.onNewsFlashImageDataDownloadComplete -= onimageDataDownloadComplete;
        }

        public void flushNews()
        {
            newsList = null;
        }

        /// <summary>
        /// Replaces the viewed ids but adds the deleted ids to those already held, skipping
        /// duplicates in both. Null input leaves everything unchanged.
        /// </summary>
        public void setViewedData(int dataFormat, JsonObject viewNewsJson)
        {
            if (viewNewsJson != null)
            {
                viewedNewsId = new List<string>();

                JsonArray jsonContent = viewNewsJson.getJsonArray(VIEWED_IDS_KEY);
                if (jsonContent != null)
                {
                    for (int i = 0; i < jsonContent.size(); i++)
                    {
                        if (!viewedNewsId.Contains(jsonContent.getString(i)))
                        {
                            viewedNewsId.Add((jsonContent.getString(i)));
                        }
                    }
                }


                jsonContent = viewNewsJson.getJsonArray(DELETED_IDS_KEY);
                if (jsonContent != null)
                {
                    for (int i = 0; i < jsonContent.size(); i++)
                    {
                        if (!deletedNewsId.Contains(jsonContent.getString(i)))
                        {
                            deletedNewsId.Add((jsonContent.getString(i)));
                        }
                    }
                }


                JsonNumber storedTimestamp = viewNewsJson.getJsonNumber(PREVIOUS_TIMESTAMP_KEY);
                if (storedTimestamp != null)
                {
                    previousTimeStamp = storedTimestamp.longValue();
                }
            }
        }

        /// <summary>
        /// Serialises the three persisted values under the same keys that setViewedData reads, so
        /// its output round-trips through that method.
        /// </summary>
        public JsonObject ViewedIdstoJson()
        {
            JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
            JsonArrayBuilder arrayBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();

            if (viewedNewsId != null)
            {
                foreach (var id in viewedNewsId)
                {
                    arrayBuilder.add(id);
                }
            }
            builder.add(VIEWED_IDS_KEY, arrayBuilder.build());

            arrayBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();

            if (viewedNewsId != null)
            {
                foreach (var id in deletedNewsId)
                {
                    arrayBuilder.add(id);
                }
            }
            builder.add(DELETED_IDS_KEY, arrayBuilder.build());
            builder.add(PREVIOUS_TIMESTAMP_KEY, previousTimeStamp);

            return builder.build();
        }

        public bool isDataLoaded()
        {
            return newsList != null;
        }

        public List<NewsEntry> entryList()
        {
            return newsList;
        }

        /// <summary>
        /// True only when a load flagged unseen news and the list has entries; the list must
        /// already be loaded.
        /// </summary>
        public bool getUnseenNews()
        {
            return unseenNews && newsList.Count > 0;
        }

        /// <summary>
        /// Marks local state dirty so the cleared flag gets saved.
        /// </summary>
        public void userSawNews()
        {
            unseenNews = false;
            GameServerState.Instance.setDirtyLocal();
        }

        public bool hasNewsBeenViewed(String id)
        {
            return viewedNewsId.Contains(id);
        }

        public bool hasNewsBeenDeleted(String id)
        {
            return deletedNewsId.Contains(id);
        }

        public void addSeenNewsId(String id)
        {
            if (!hasNewsBeenViewed(id))
            {
                viewedNewsId.Add(id);
                GameServerState.Instance.setDirtyLocal();
            }
        }

        /// <summary>
        /// Deleting moves an id out of the viewed list, so this path never leaves an id in both
        /// lists; repeat calls change nothing.
        /// </summary>
        public void addDeletedNewsId(String id)
        {
            if (!hasNewsBeenDeleted(id))
            {
                deletedNewsId.Add(id);
                if (hasNewsBeenViewed(id))
                {
                    viewedNewsId.Remove(id);
                }
                GameServerState.Instance.setDirtyLocal();
            }
        }

        /// <summary>
        /// An empty list counts as loaded for isDataLoaded, unlike the null that flushNews sets.
        /// </summary>
        private void setListToEmpty()
        {
            flushNews();
            newsList = new List<NewsEntry>();
        }

        /// <summary>
        /// Any exception while reading, such as a missing key, leaves newsList null rather than
        /// partly filled. With a stored timestamp of 100, a latest of 120 marks news unseen and a
        /// latest of 100 does not; on success, latest replaces the stored timestamp.
        /// </summary>
        private void fromJson(JsonObject o)
        {
            setListToEmpty();

            try
            {
                JsonArray contentArray = o.getJsonArray("news_entries");

                for (int i = 0; i < contentArray.size(); i++)
                {
                    newsList.Add(new NewsEntry(contentArray.getJsonObject(i)));
                }

                long latest = o.getJsonNumber("latest").longValue();

                if (latest > previousTimeStamp)
                {
                    unseenNews = true;
                }
                else
                {
                    unseenNews = false;
                }

                previousTimeStamp = latest;
            }
            catch (Exception e)
            {
                Debug.Log("Malformed Json : " + e.Message);
                newsList = null;
            }
            // Reversed in the same way as NewsEntry.jsonArrayToList, so the last array element
            // comes first.
            if (newsList != null)
            {
                newsList.Reverse();
            }
        }

        /// <summary>
        /// Rebuilds the list from the news_list placement; unseen is set if any entry's id is not
        /// among the viewed ids.
        /// </summary>
        private void fromNativeAdPlacement()
        {
            setListToEmpty();

            NativeAdPlacement placement = UnityAdManager.GetNativeAdPlacement("news_list");

            List<NativeAd> ads = placement.getAds();


            unseenNews = false;

            for (int i = 0; i < ads.Count; i++)
            {
                newsList.Add(new NewsEntry(ads[i]));
                // Index i lines up with ads[i] because the list was emptied just before the loop.
                if (!newsList[i].viewed)
                {
                    unseenNews = true;
                }
            }
        }

        /// <summary>
        /// Other placements finish downloads too; only news_list triggers a rebuild.
        /// </summary>
        public void onimageDataDownloadComplete(string placement)
        {
            if (!placement.Equals("news_list", StringComparison.Ordinal))
            {
                return;
            }
            newsListRecieved(string.Empty);
        }

        /// <summary>
        /// Listeners run after the list is rebuilt, so they can read entryList at once.
        /// </summary>
        void newsListRecieved(string data)
        {
            fromNativeAdPlacement();

            if (onNewsListLoaded != null)
                onNewsListLoaded();
        }

        /// <summary>
        /// Failure leaves an empty but loaded list and notifies listeners the same way success
        /// does.
        /// </summary>
        void newsListRequestFailed()
        {
            setListToEmpty();

            if (onNewsListLoaded != null)
                onNewsListLoaded();
        }
    }
}
