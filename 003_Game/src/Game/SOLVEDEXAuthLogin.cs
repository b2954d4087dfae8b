/*
 * One login credential of username, password and type, with JSON conversion keyed by the constants
 * below: null fields are skipped on write and stay null when their key is missing on read.
 * Equality compares all three fields and treats null and empty strings as equal, which
 * AuthAccount.addLogin uses to avoid duplicate logins.
 */
using UnityEngine;
using javax.json;
using System.Collections.Generic;

namespace Game{
public class SOLVEDEXAuthLogin{
	protected const string USERNAME = "username";
	protected const string PASSWORD = "password";
	protected const string TYPE = "type";

	public string username;
	public string password;
	public string type;

	public SOLVEDEXAuthLogin(){}

	public SOLVEDEXAuthLogin(JsonObject json){
		if(json.containsKey(USERNAME)) username = json.getString(USERNAME);
		if(json.containsKey(PASSWORD)) password = json.getString(PASSWORD);
		if(json.containsKey(TYPE)) type = json.getString(TYPE);
	}
	
	public JsonObject toJson(){
		JsonObjectBuilder bob = Game.Shared.GameServerStateBase.getJsonFactory().createObjectBuilder();
		if(username != null) bob.add(USERNAME, username);
		if(password != null) bob.add(PASSWORD, password);
		if(type != null) bob.add(TYPE, type);
		return bob.build();
	}

	public static JsonArray listToJson(List<SOLVEDEXAuthLogin> logins){
		JsonArrayBuilder bar = Game.Shared.GameServerStateBase.getJsonFactory().createArrayBuilder();
		for(int i = 0; i < logins.Count; i++){
			bar.add(logins[i].toJson());
		}
		
		return bar.build();
	}
	
	public static List<SOLVEDEXAuthLogin> jsonToList(JsonArray array){
		List<SOLVEDEXAuthLogin> returnList = new List<SOLVEDEXAuthLogin>();
		for(int i = 0; i < array.size(); i++){
			returnList.Add(new SOLVEDEXAuthLogin(array.getJsonObject(i)));
		}
		return returnList;
	}

	/// <summary>
	/// Returns false for null or for any object that is not a SOLVEDEXAuthLogin; the cast to
	/// System.Object keeps the null test a plain reference comparison.
	/// </summary>
	public override bool Equals(System.Object obj){
		if(obj == null){
			return false;
		}
		SOLVEDEXAuthLogin l = obj as SOLVEDEXAuthLogin;
		if((System.Object)l == null){
			return false;
		}
		return (AreEqual(type, l.type) && AreEqual(username, l.username) && AreEqual(password, l.password));
	}

	public bool Equals(SOLVEDEXAuthLogin l){
		if(l == null){
			return false;
		}
		return (AreEqual(type, l.type) && AreEqual(username, l.username) && AreEqual(password, l.password));
	}

	/// <summary>
	/// Null and empty count as the same, so AreEqual(null, "") is true, while AreEqual("a", "A") is
	/// false because string.Equals is ordinal and case-sensitive.
	/// </summary>
	public static bool AreEqual(string a, string b){
		if(string.IsNullOrEmpty(a)){
			return string.IsNullOrEmpty(b);
		}
		return string.Equals(a,b);
	}
}
}
