// Stand-in for the secure storage plugin (SecureStorage: the device keychain/keystore): each
// named property set is a JSON file under SecureStorage/ in the persistent data path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class SecureStorage
{
    static string pathFor(string key)
    {
        return Path.Combine(Path.Combine(Application.persistentDataPath, "SecureStorage"), Uri.EscapeDataString(key) + ".json");
    }

    public static bool hasProperties(string key)
    {
        return File.Exists(pathFor(key));
    }

    /// <summary>
    /// Null when nothing is stored under key.
    /// </summary>
    public static Dictionary<string, string> getProperties(string key)
    {
        if (!hasProperties(key))
        {
            return null;
        }
        Hashtable stored = MiniJSON.jsonDecode(File.ReadAllText(pathFor(key))) as Hashtable;
        if (stored == null)
        {
            return null;
        }
        Dictionary<string, string> properties = new Dictionary<string, string>();
        foreach (DictionaryEntry entry in stored)
        {
            properties[(string)entry.Key] = entry.Value as string;
        }
        return properties;
    }

    /// <summary>
    /// Replaces the whole set stored under key.
    /// </summary>
    public static void setProperties(string key, Dictionary<string, string> properties)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(pathFor(key)));
        File.WriteAllText(pathFor(key), MiniJSON.jsonEncode(properties));
    }

    public static void removeProperties(string key)
    {
        File.Delete(pathFor(key));
    }
}
