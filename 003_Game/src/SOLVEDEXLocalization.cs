using UnityEngine;
using Localization;
using UnityCommon.Singleton;

/// <summary>
/// The game's text lookup; it reads from the localization manager, so a missing text comes back
/// as its key.
/// </summary>
public class SOLVEDEXLocalization : SingletonBehaviour<SOLVEDEXLocalization>
{
    public string getString(string key)
    {
        return QUANEROLocalizationGlobal.Manager.get(key);
    }

    /// <summary>
    /// The short code of the language the texts are in, e.g. "en".
    /// </summary>
    public string CurrentLanguage
    {
        get { return QUANEROLocalizationGlobal.Manager.CurrentLanguageString; }
    }
}
