// Simple component that replaces the text of a Text component and the options of a Dropdown with their localized strings, then removes itself

using UnityEngine;
using UnityCommon.Singleton;
using UnityEngine.UI;
using System.Collections.Generic;

public class uguiSOLVEDEXLocalize : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		try {
		// Without the localization singleton the text stays as the key; finally still removes this
		// component.
		if(!SingletonBehaviour<SOLVEDEXLocalization>.Exists)
			return;
		
		Text text = GetComponent<Text>();
			
		if(text)
		{
			text.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(text.text);
		}
		
		Dropdown dropdown = GetComponent<Dropdown>();
			
		if(dropdown)
		{
				List<Dropdown.OptionData> newOptions = new List<Dropdown.OptionData>();
				foreach(Dropdown.OptionData option in dropdown.options)
				{
				// Option images are kept; only the labels are translated.
				newOptions.Add( new Dropdown.OptionData( SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(option.text) , option.image));
			}
				dropdown.options = newOptions;
			}
		}finally{
			// Runs once: the component goes whether it translated, returned early or threw.
			Destroy(this);
		}
	}
}
