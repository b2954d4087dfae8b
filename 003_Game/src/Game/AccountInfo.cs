/*
 * Holds the locally known login accounts and which one is current, and converts them to and from
 * JSON. Only the current account's user game id is saved, and loading resolves that id against the
 * account list, so the current account survives a round trip only if it is also in the list.
 * Lookups by login go through each account's loginExists. Most methods treat a null list as empty
 * rather than creating it; addAccount is the one that creates it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using javax.json;
using Game.Shared;

namespace Game {
    public class AccountInfo {

        protected const string CURRENT_ACCOUNT_KEY = "current";
        /// <summary>
        /// Key for the current account's user game id; the account object itself is stored only
        /// under the list key.
        /// </summary>
        protected const string CURRENT_AUTH_ACCOUNT_KEY = "currentUserGameId";
        protected const string ACCOUNT_LIST_KEY = "accounts";

        public AuthAccount currentAccount;
        public List<AuthAccount> accountList;

        public AccountInfo() {
        }

        public AccountInfo(JsonObject json) {
            Debug.Log("AccountInfo json " + json.toString());

            if (json.containsKey(AccountInfo.ACCOUNT_LIST_KEY)) {
                accountList = AuthAccount.jsonToList(json.getJsonArray(AccountInfo.ACCOUNT_LIST_KEY));
            }

            // Runs after the list is loaded so the lookup can succeed; if the list key was absent
            // or no account has this id, currentAccount stays null.
            if (json.containsKey(AccountInfo.CURRENT_AUTH_ACCOUNT_KEY)) {
                currentAccount = findAccountByUserGameId(json.getString(AccountInfo.CURRENT_AUTH_ACCOUNT_KEY));
            }
        }

        /// <summary>
        /// saveToken is passed through to AuthAccount.listToJson; when currentAccount is null or
        /// accountList is null, the matching key is left out.
        /// </summary>
        public JsonObject toJson(bool saveToken = true) {
            JsonObjectBuilder job = GameServerStateBase.getJsonFactory().createObjectBuilder();

            if (currentAccount != null) {
                job.add(CURRENT_AUTH_ACCOUNT_KEY, currentAccount.getUserGameId());
            }

            if(accountList != null) {
                job.add(ACCOUNT_LIST_KEY, AuthAccount.listToJson(accountList, saveToken));
            }

            return job.build();
        }

        public AuthAccount findAccountByUserGameId(string userGameId) {
            if (accountList != null) {
                for (int i = 0; i < accountList.Count; i++) {
                    // String == compares by value; if two accounts share an id, the first in the
                    // list wins.
                    if (accountList[i].getUserGameId() == userGameId) {
                        return accountList[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Will move the new account to the current account
        /// </summary>
        /// <param name="newAccount"></param>
        public void useAccount(AuthAccount newAccount) {
            currentAccount = newAccount;
        }

        /// <summary>
        /// Adds the account if it's not already in the list
        /// </summary>
        /// <param name="newAccount"></param>
        public void addAccount(AuthAccount newAccount) {
            if (accountList == null) {
                accountList = new List<AuthAccount>();
            }

            // The account is skipped if any one of its logins already belongs to any listed
            // account; an account with an empty loginList is always added.
            for (int i = 0; i < newAccount.loginList.Count; i++) {
                if (findAccountWithLogin(newAccount.loginList[i]) != null) {
                    //This is already in the list, do nothing
                    return;
                }
            }

            // Not in the list yet, add it
            accountList.Add(newAccount);
        }

        /// <summary>
        /// List.Remove uses the type's equality, but the current account is cleared by matching
        /// user game id, so a different object with the same id also clears it.
        /// </summary>
        public void deleteAccount(AuthAccount account) {
            if (accountList != null && account != null) {
                accountList.Remove(account);
                if (currentAccount != null && currentAccount.getUserGameId() == account.getUserGameId()) {
                    currentAccount = null;
                }
            }
        }

        public void clear() {
            if (accountList != null) {
                accountList.Clear();
            }
            currentAccount = null;
        }

        /// <summary>
        /// Returns the first account with exactly one login whose last login type is "anon", or
        /// null.
        /// </summary>
        public AuthAccount getUnboundAccount() {
            if (accountList != null) {
                for (int i = 0; i < accountList.Count; i++) {
                    if (accountList[i].loginList.Count == 1 && accountList[i].lastLogin.type.Equals("anon")) {
                        return accountList[i];
                    }
                }
            }

            return null;
        }

        public List<string> getUsernames(string type) {
            List<string> allUsernames = new List<string>();

            if (accountList != null) {
                for (int i = 0; i < accountList.Count; i++) {
                    // On the first account with a null login list, or the first login with a null
                    // type, the method returns what it has collected so far and skips the
                    // remaining accounts.
                    if (accountList[i].loginList == null) {
                        Debug.Log("getUsernames() loginList is null");
                        return allUsernames;
                    }

                    for (int j = 0; j < accountList[i].loginList.Count; j++) {
                        if (accountList[i].loginList[j].type == null) {
                            Debug.Log("getUsernames() login type is null");
                            return allUsernames;
                        }

                        if (accountList[i].loginList[j].type.Equals(type)) {
                            allUsernames.Add(accountList[i].loginList[j].username);
                        }
                    }
                }
            }

            return allUsernames;
        }

        public AuthAccount findAccountWithLogin(string username, string type) {
            if(accountList != null) {
                for (int i = 0; i < accountList.Count; i++) {
                    if (accountList[i].loginExists(username, type)) {
                        return accountList[i];
                    }
                }
            }

            return null;
        }

        public AuthAccount findAccountWithLogin(SOLVEDEXAuthLogin login) {
            if (accountList != null) {
                for (int i = 0; i < accountList.Count; i++) {
                    if (accountList[i].loginExists(login)) {
                        return accountList[i];
                    }
                }
            }

            return null;
        }

        public bool isCurrentAccount(SOLVEDEXAuthLogin login) {
            if (currentAccount == null) {
                return false;
            }

            if (currentAccount.loginExists(login)) {
                return true;
            }

            return false;
        }

        public bool hasAccount() {
            if (accountList != null && accountList.Count > 0) {
                return true;
            }
            return false;
        }

        public int numAccounts() {
            if (accountList != null) {
                return accountList.Count;
            }

            return 0;
        }

        /// <summary>
        /// One id per listed account in list order; empty when there is no list.
        /// </summary>
        public List<string> getGameIds()
        {
            List<string> gameIds = new List<string>();
            if(accountList != null)
            {
                for(int i = 0; i < accountList.Count; i++)
                {
                    gameIds.Add(accountList[i].getUserGameId());
                }
            }
            return gameIds;
        }
    }
}
