using UnityEngine;
using UnityCommon.Singleton;

/// <summary>
/// Puts the localized text of key on the UILabel beside it when it starts and whenever it is
/// enabled again; a key that has no text shows as it is.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class UILocalizeSOLVEDEX : MonoBehaviour
{
    public string key;

    private bool started;

    private void Start()
    {
        started = true;
        Localize();
    }

    private void OnEnable()
    {
        if (started)
        {
            Localize();
        }
    }

    public void Localize()
    {
        if (string.IsNullOrEmpty(key) || !SingletonBehaviour<SOLVEDEXLocalization>.Exists)
        {
            return;
        }

        string text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(key);
        UILabel label = GetComponent<UILabel>();
        if (label != null)
        {
            label.text = string.IsNullOrEmpty(text) ? key : text;
        }
    }
}
