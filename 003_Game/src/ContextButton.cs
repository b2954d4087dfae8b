using System.Xml;
using UnityEngine;

//Class to store data about individual buttons which will be displayed.
public class ContextButton {
	public Transform buttonPrefab_;
	private string id_;
	private string imageName_;
	private string imageAtlas_;
	private string function_;
	private string parameterString_;

	/// <summary>
	/// Missing attributes leave the field null, except parameters, which defaults to an empty
	/// string.
	/// </summary>
	public ContextButton(XmlNode buttonData) {
		parameterString_ = string.Empty;

		//Attempt to grab all button attributes and store them in fields accessed by properties.
		if (buttonData.Attributes["id"] != null) {
			id_ = buttonData.Attributes["id"].InnerText;
		}
		if (buttonData.Attributes["imageName"] != null) {
			imageName_ = buttonData.Attributes["imageName"].InnerText;
		}
		if (buttonData.Attributes["imageAtlas"] != null) {
			imageAtlas_ = buttonData.Attributes["imageAtlas"].InnerText;
		}
		if (buttonData.Attributes["function"] != null) {
			function_ = buttonData.Attributes["function"].InnerText;
		}
		if (buttonData.Attributes["parameters"] != null) {
			parameterString_ = buttonData.Attributes["parameters"].InnerText;
		}
	}
	
	public string ID {
		get{
			return id_;
		}
	}

	public string ImageName {
		get{
			return imageName_;
		}
	}

	public string ImageAtlas {
		get{
			return imageAtlas_;
		}
	}

	public string Function {
		get{
			return function_;
		}
	}

	public string ParameterString {
		get {
			return parameterString_;
		}
	}
}
