/*
 * Holds one account's game id, optional token, latest login and known logins, and converts them to
 * and from JSON using the key constants below. The JSON constructor mirrors toJson, so a written
 * account reads back with the same fields, except the token when saveToken is false. addLogin
 * creates the login list on first use and skips entries equal to one already stored.
 */
using UnityEngine;
using javax.json;
using System.Collections.Generic;
using System;

namespace Game{
public class AuthAccount{
	protected const string TOKEN = "token";
	protected const string LAST_LOGIN = "last_login";
	protected const string LOGIN_LIST = "logins";

	protected const string USER_GAME_ID_KEY = "user_game_id";

	private string userId;
	private string userGameId;
	public SOLVEDEXAuthLogin lastLogin;
	public string token;
	public List<SOLVEDEXAuthLogin> loginList;

	public AuthAccount(string userGameId){
		this.userGameId = userGameId;
	}

	public AuthAccount(JsonObject json){
		if(json.containsKey(USER_GAME_ID_KEY)){
			userGameId = json.getString(USER_GAME_ID_KEY);
		}

		if(json.containsKey(TOKEN)){
			token = json.getString(TOKEN);
		}
		if(json.containsKey(LAST_LOGIN)){
			lastLogin = new SOLVEDEXAuthLogin(json.getJsonObject(LAST_LOGIN));
		}
		if(json.containsKey(LOGIN_LIST)){
			loginList = SOLVEDEXAuthLogin.jsonToList(json.getJsonArray(LOGIN_LIST));
		}
	}

	/// <summary>
	/// Null fields are left out rather than written as JSON null, so the constructor's containsKey
	/// checks leave them null on reload; passing false omits the token from the output.
	/// </summary>
	public JsonObject toJson(bool saveToken = true){
		JsonObjectBuilder bob = Game.Shared.GameServerStateBase.getJsonFactory().createObjectBuilder();
		if(userGameId != null) bob.add(USER_GAME_ID_KEY, userGameId);
		if(lastLogin != null) bob.add(LAST_LOGIN, lastLogin.toJson());
		if(saveToken && token != null) bob.add(TOKEN, token);
		if(loginList != null) bob.add(LOGIN_LIST, SOLVEDEXAuthLogin.listToJson(loginList));
		return bob.build();
	}

	/// <summary>
	/// Each account is written in list order with the same saveToken choice, and jsonToList reads
	/// such an array back in that order.
	/// </summary>
	public static JsonArray listToJson(List<AuthAccount> accounts, bool saveToken = true){
		JsonArrayBuilder bar = Game.Shared.GameServerStateBase.getJsonFactory().createArrayBuilder();
		for(int i = 0; i < accounts.Count; i++){
			bar.add(accounts[i].toJson(saveToken));
		}
		
		return bar.build();
	}
	
	public static List<AuthAccount> jsonToList(JsonArray array){
		List<AuthAccount> returnList = new List<AuthAccount>();
		for(int i = 0; i < array.size(); i++){
			returnList.Add(new AuthAccount(array.getJsonObject(i)));
		}
		return returnList;
	}

	public bool loginExists(SOLVEDEXAuthLogin login){
		for(int i = 0; i < loginList.Count; i++){
			if(loginList[i].Equals(login)){
				return true;
			}
		}
		return false;
	}

	public SOLVEDEXAuthLogin getLogin(string username, string type){
		for(int i = 0; i < loginList.Count; i++){
			if(loginList[i].username == username && loginList[i].type == type){
				return loginList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Matches on username and type only, ignoring password, and uses == so null and an empty
	/// string differ here, unlike in SOLVEDEXAuthLogin.Equals.
	/// </summary>
	public bool loginExists(string username, string type){
		for(int i = 0; i < loginList.Count; i++){
			if(loginList[i].username == username && loginList[i].type == type){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only records the login as the latest one and does not add it to loginList, so addLogin is
	/// needed as well for it to be listed or saved there.
	/// </summary>
	public void useLogin(SOLVEDEXAuthLogin login){
		this.lastLogin = login;
	}

	public void addLogin(SOLVEDEXAuthLogin login){
		if(loginList == null){
			loginList = new List<SOLVEDEXAuthLogin>();
		}
		if(!loginExists(login)){
			loginList.Add(login);
		}
	}

	public string getUserGameId() {
		return userGameId;
	}

	public void setUserGameId(string id) {
		this.userGameId = id;
	}

}
}
