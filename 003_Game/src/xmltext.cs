/*
 * Loads localization strings from an XML spreadsheet of Worksheet, Table, Row and Cell elements.
 * In the first row, the cell reading REF_ID marks the key column, and each cell that looks like a
 * language code marks one language column. Each later row with a key adds it to refIds_ and its
 * texts to the per-language lists. The lists are padded so that position i in every list belongs
 * to refIds_[i], the pairing that getLanguage and getLanguageDictionary read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;
using System.Globalization;

public class xmltext
{
	/// <summary>
	/// Matches two letters with an optional hyphen and two more letters, such as en or pt-BR.
	/// </summary>
	private const string LAGNGUAGE_PATTERN = "^[A-Za-z]{2}(-[A-Za-z]{2})?$";
	private const string REF_ID 		   = "REF_ID";

	
	private XmlDocument doc_;
	private Dictionary<int, string> langs_ = new Dictionary<int, string>();
	private List<string> refIds_ = new List<string>();
	private Dictionary<string, List<string>> languageData_ = new Dictionary<string, List<string>>();
	
	public xmltext (TextAsset quanero)
	{
		doc_ = new XmlDocument ();
		// A null resolver stops loading from fetching external DTDs or entities.
		doc_.XmlResolver = null;
		using (MemoryStream memoryStream = new MemoryStream (quanero.bytes)) {
			doc_.Load(memoryStream);
		}
		process ();
	}
	
	public xmltext (string path)
	{
		doc_ = new XmlDocument ();
		doc_.XmlResolver = null;
		doc_.Load (path);
		process ();
	}
	
	/// <summary>
	/// ss:Index is 1-based and gives the column of a cell that follows omitted ones; a cell with
	/// ss:Index 4 lands in column 3, and later cells in that row continue from 4.
	/// </summary>
	private static int SpecificIndex(int baseIndex, XmlElement rowOrColumn) {
		if (rowOrColumn.HasAttribute ("ss:Index")) {
			return int.Parse(rowOrColumn.GetAttribute("ss:Index"), NumberStyles.Any, CultureInfo.InvariantCulture) - 1;
		}
		return baseIndex;
	}
	
	private void process ()
	{
		int refIdCol = -1;
		
		// Only the first worksheet and its first table are read; with no worksheet or no rows,
		// nothing is loaded.
		XmlNodeList xmllist0 = doc_.GetElementsByTagName ("Worksheet");
		if (xmllist0.Count == 0) {
			return;
		}
		XmlElement xml0 = (XmlElement)xmllist0 [0];
		
		XmlElement xml1 = null;
		xml1 = (XmlElement)xml0.GetElementsByTagName ("Table")[0];
		
		XmlNodeList xmllist2 = xml1.GetElementsByTagName ("Row");
		if (xmllist2.Count == 0) {
			return;
		}
		XmlElement xml2 = (XmlElement)xmllist2 [0];
		Regex regex = new Regex (LAGNGUAGE_PATTERN);
		XmlNodeList cells = xml2.GetElementsByTagName ("Cell");
		int index = 0;
		for (int cellIdx = 0; cellIdx < cells.Count; cellIdx++) {
			XmlElement xml3 = (XmlElement) cells [cellIdx];
			// note: needed for nullified cells being omitted from XML.
			index = SpecificIndex(index, xml3);
			
			// Keeps a running column that jumps to any explicit index, so cells after skipped
			// empties still line up; when no index was seen, column is cellIdx.
			int column = index++;
			string text = xml3.InnerText;
			if (text.Equals (REF_ID)) {
				refIdCol = column;
			} else if (regex.IsMatch (text)) {
				// Codes are stored lowercased, which makes the later lookups case-insensitive.
				langs_ [column] = text.ToLower ();
				languageData_ [text.ToLower ()] = new List<string> ();
			}
		}
		
		Dictionary<string, string> rowData = new Dictionary<string, string>();
		
		for (int rowIdx = 1; rowIdx < xmllist2.Count; rowIdx++) {
			rowData.Clear();
            
			XmlElement xml4  = (XmlElement)xmllist2[rowIdx];
			XmlNodeList cells2 = xml4.GetElementsByTagName("Cell");
			
			index = 0;
            for (int cellIdx = 0; cellIdx < cells2.Count; cellIdx++)
            {
                XmlElement xml5 = (XmlElement)cells2[cellIdx]; 
				// note: needed for nullified cells being omitted from XML.
				index = SpecificIndex(index, xml5);
				int column = index++;
				// Cells in columns that are neither the key nor a language are ignored.
				if (column == refIdCol) {
	                rowData[REF_ID] = xml5.InnerText;
				} else {
					string langCode;
					if (langs_.TryGetValue(column, out langCode)) {
						rowData[langCode] = xml5.InnerText;
					}
				}
			}
			
			// @note: we're ensuring lengths so not checking above dictionaries for null or undefined
            string refIdText;
            // Rows without a REF_ID cell are skipped. Example: with headers REF_ID, en, fr, a row
            // of HELLO and Hello with the fr cell omitted adds HELLO to refIds_, Hello to en and
            // an empty string to fr.
            if (rowData.TryGetValue(REF_ID, out refIdText))
            {
				refIds_.Add(refIdText);
				foreach (KeyValuePair<string, string> data in rowData)
				{
					if (!data.Key.Equals(REF_ID))
					{
						List<string> dataList = languageData_[data.Key];
						dataList.Add(data.Value);
					}
				}
				
				// @note: push empty entries into all lists without an entry for this ref id
				foreach(List<string> dataList in languageData_.Values)
				{
					while (dataList.Count < refIds_.Count) {
						dataList.Add(string.Empty);
					}
				}
				
			}
        }
    }
	
	public KeyValuePair<string, string>[] getLanguage(string lang) {
		string langLower = lang.ToLower();
		
		List<string> dataList;
		if (!languageData_.TryGetValue (langLower, out dataList)) {
			return null;
		}
		KeyValuePair<string, string>[] data = new KeyValuePair<string, string>[dataList.Count];
		for (int i = 0; i < dataList.Count; i++) {
			data[i] = new KeyValuePair<string, string>(refIds_[i], dataList[i]);
		}
		return data;
	}
	
	public Dictionary<string, string> getLanguageDictionary(string lang) {
		string langLower = lang.ToLower();
		
		List<string> dataList;
		if (!languageData_.TryGetValue (langLower, out dataList)) {
			return null;
		}
		Dictionary<string, string> dict = new Dictionary<string, string>();
		for (int i = 0; i < dataList.Count; i++) {
			// A repeated ref id keeps its last text here, while getLanguage returns a pair for
			// each occurrence.
			dict[refIds_[i]] = dataList[i];
		}
		return dict;
	}
	
	public string[] Langs
	{
		get {
			// Language codes in the dictionary's enumeration order.
			string[] langs = new string[langs_.Count];
			langs_.Values.CopyTo(langs, 0);
			return langs;
		}
	}
}
