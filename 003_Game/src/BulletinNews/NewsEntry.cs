/*
 * Holds one bulletin news item, built either from a JSON object or from a native ad. Both paths
 * fill the same text and icon fields. Each then asks the game's bulletin news list whether the id
 * has already been viewed or deleted, so that list's saved ids must be loaded before entries are
 * built.
 */
using System;
using System.Collections.Generic;
using ads;
using Game;
using javax.json;
using UnityEngine;

namespace BulletinNews
{
    public class NewsEntry
    {
        protected const String ID_KEY = "id";
        protected const String DESCRIPTION_KEY = "description";
        protected const String TITLE_KEY = "title";
        protected const String VIEWED_KEY = "viewed";
        protected const String ICON_KEY = "icon";

        public string id;
        public string description;
        public string title;
        public string icon;
        public bool viewed;

        public bool deleted;

        /// <summary>
        /// Set only when the entry was built from an ad; it stays null for JSON entries.
        /// </summary>
        public NativeAd nativeAd;

        public NewsEntry()
        {
        }

        public NewsEntry(JsonObject o)
        {
            fromJson(o);
        }

        public NewsEntry(NativeAd ad)
        {
            nativeAd = ad;
            fromNativeAd(nativeAd);
        }

        public void fromNativeAd(NativeAd ad)
        {
            // The prefix keeps ad ids apart from JSON news ids in the shared viewed and deleted
            // lists; ad id 42 becomes NativeAd_42.
            id = "NativeAd_" + ad.id;
            description = ad.description;
            title = ad.title;
            icon = ad.iconImagePath;
            viewed = GameServerState.Instance.getBulletinNews().hasNewsBeenViewed(id);
            deleted = GameServerState.Instance.getBulletinNews().hasNewsBeenDeleted(id);
        }

        private void fromJson(JsonObject json)
        {
            id = json.getString(ID_KEY);
            description = json.getString(DESCRIPTION_KEY);
            title = json.getString(TITLE_KEY);
            icon = json.getString(ICON_KEY);
            viewed = GameServerState.Instance.getBulletinNews().hasNewsBeenViewed(id);
            deleted = GameServerState.Instance.getBulletinNews().hasNewsBeenDeleted(id);
        }

        public bool Viewed
        {
            get { return viewed; }
            set { viewed = value; }
        }

        public bool Deleted
        {
            get { return deleted; }
            set { deleted = value; }
        }

        /// <summary>
        /// Builds one entry per array element, then reverses the order, so input [a, b, c] comes
        /// back as [c, b, a].
        /// </summary>
        public static List<NewsEntry> jsonArrayToList(int version, JsonArray contents)
        {
            List<NewsEntry> list = new List<NewsEntry>();
            for (int i = 0; i < contents.size(); i++)
            {
                JsonObject o = contents.getJsonObject(i);
                NewsEntry message = new NewsEntry(o);
                list.Add(message);
            }
            list.Reverse();
            return list;
        }
    }
}
