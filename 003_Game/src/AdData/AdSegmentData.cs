/*
 * Keeps a set of purchase-related string values keyed by the names of KEY, and saves them as a
 * JSON object whose segment_data entry is an array of two-element [key, value] arrays. setValue
 * and incrementNumericValue both write through modifyEntry, which adds a new entry or overwrites
 * an existing one. getValue and containsKey turn the enum into its name first, so every stored key
 * is an enum name. Loading rebuilds a SortedDictionary from those pairs, so entries come back in
 * key order: AMOUNT_SPENT, LAST_PURCHASE_DATE, NUMBER_OF_PURCHASES.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Shared;
using javax.json;

namespace AdData
{
    public class AdSegmentData
    {
        //this is where we store the JSON format of our sortedset, json arrays can be unsorted which is a problem.
        public const String segmentDataKey = "segment_data";

        public enum KEY { AMOUNT_SPENT, NUMBER_OF_PURCHASES, LAST_PURCHASE_DATE }

        /// <summary>
        /// Starts empty, and the JSON constructor leaves it empty when segment_data is missing.
        /// </summary>
        protected SortedDictionary<String, String> currentData = new SortedDictionary<String, String>();

        public AdSegmentData() { }
        public AdSegmentData(JsonObject json)
        {
            if(json.containsKey(segmentDataKey))
            {
                currentData = jsonArrayToList(json.getJsonArray(segmentDataKey));
            }
        }
        /// <summary>
        /// Keeps the caller's dictionary itself, so later changes through either reference are seen
        /// by both.
        /// </summary>
        public AdSegmentData(SortedDictionary<string,string> mapData)
        {
            currentData = mapData;
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            json.add(segmentDataKey, listToJsonArray(currentData));
            return json.build();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers that change it change this object.
        /// </summary>
        public SortedDictionary<string, string> getMediationParams()
        {
            return currentData;
        }

        public void setValue(KEY key, String value)
        {
            modifyEntry(key, value);
        }
        /// <summary>
        /// A missing key is set to incrementBy itself, and an existing "3" with incrementBy 2
        /// becomes "5". A value that int.Parse rejects, such as "abc", is left as it is and only an
        /// error is logged.
        /// </summary>
        public void incrementNumericValue(KEY key, int incrementBy)
        {
            if (!containsKey(key))
            {
                modifyEntry(key, incrementBy.ToString());
            }
            else
            {
                try
                {
                    int currentValue = int.Parse(getValue(key));
                    modifyEntry(key, (currentValue + incrementBy).ToString());
                }
                catch { GameServerState.debugPrintErrorCommand("tried to increment a value that is not a number"); }
            }
        }

        private void modifyEntry(KEY key, String value)
        {
            String keyString = key.ToString();
            if(containsKey(key))
            {
                currentData[keyString] = value;
            }
            else
            {
                currentData.Add(keyString, value);
            }

        }

        private void removeEntry(KEY key)
        {
            String keyString = key.ToString();
            if(containsKey(key))
            {
                currentData.Remove(keyString);
            }
        }

        /// <summary>
        /// Returns null when the key is absent; incrementNumericValue checks containsKey first, so
        /// its int.Parse never receives that null.
        /// </summary>
        private String getValue(KEY key)
        {
            String keyString = key.ToString();
            if (containsKey(key))
            {
                return currentData[keyString];
            }
            else return null;
        }

        private bool containsKey(KEY key)
        {
            String keyString = key.ToString();
            return currentData.ContainsKey(keyString);
        }

        static private JsonArray listToJsonArray(SortedDictionary<String, String> dict)
        {
            JsonArrayBuilder json = GameServerStateBase.getJsonFactory().createArrayBuilder();
            foreach (var item in dict)
            {
                JsonArrayBuilder entry = GameServerStateBase.getJsonFactory().createArrayBuilder();
                entry.add(item.Key);
                entry.add(item.Value);
                json.add(entry.build());
            }

            return json.build();
        }

        static private SortedDictionary<String, String> jsonArrayToList(JsonArray contents)
        {

            SortedDictionary<String, String> dict = new SortedDictionary<String, String>();
            for (int i = 0; i < contents.size(); i++ )
            {
                JsonArray entry = contents.getJsonArray(i);
                // Each entry must hold the key at index 0 and the value at index 1. A repeated key
                // makes Add throw, which ends the whole load.
                dict.Add(entry.getString(0), entry.getString(1));
            }

            return dict;
        }
    }
}
