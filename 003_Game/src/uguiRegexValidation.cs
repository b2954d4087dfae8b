/*
 * Recolors a sibling InputField by whether its text matches a case-insensitive pattern. Awake
 * saves the original colors, checks the current text and rechecks on every edit. OnDestroy removes
 * the listener.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityCommon.Singleton;

public class uguiRegexValidation : MonoBehaviour
{
    public string validRegex = ".*";
	private InputField input;

	private ColorBlock initialColor;
    public ColorBlock invalidColor;

    private Regex regex;

    void Awake()
    {
        // The pattern is compiled only here, so changing validRegex later has no effect. Without ^
        // and $ any substring match counts, e.g. [0-9]+ accepts "a1".
        regex = new Regex(validRegex, RegexOptions.IgnoreCase);
        input = GetComponent<InputField>();

        if (input != null)
        {
            initialColor = input.colors;

            ValueChangeCheck(input.text);

            input.onValueChanged.AddListener(ValueChangeCheck);
        }
    }

	private void ValueChangeCheck(string value)
    {
        if (input != null)
        {
            if (isValid())
            {
                input.colors = initialColor;
            }
            else
            {
                input.colors = invalidColor;
            }
        }
    }

    private void OnDestroy()
    {
        if (input != null)
        {
            input.onValueChanged.RemoveListener(ValueChangeCheck);
        }
    }

    public bool isValid()
    {
        return regex.IsMatch(input.text);
    }
}
