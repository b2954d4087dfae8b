using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityCommon.Singleton;

namespace UnityCommon
{
    /// <summary>
    /// Sends a customer-support request, with the player's save files attached, to the support
    /// server at Address and reports the HTTP status through OnCSRResponse.
    /// </summary>
    public class CSRSupport : SingletonBehaviour<CSRSupport>
    {
        public delegate void CSRResponseHandler(int responseCode, string response);

        /// <summary>
        /// Called once per request: 200 when the server took it, 0 when it could not be reached.
        /// </summary>
        public static CSRResponseHandler OnCSRResponse;

        public static string Address = string.Empty;

        /// <summary>
        /// files lists (VFS alias, path) pairs whose contents are attached; extraFiles are attached
        /// by name as given.
        /// </summary>
        public static void SendCSRData(string game, string name, string category, string displayName, string level,
            string loginType, string email, string subject, string message, string clientVersion, string deviceModel,
            string os, string userGameId, List<KeyValuePair<string, string>> files, Dictionary<string, string> extraFiles)
        {
            WWWForm form = new WWWForm();
            form.AddField("game", game);
            form.AddField("name", name);
            form.AddField("category", category);
            form.AddField("displayName", displayName);
            form.AddField("level", level);
            form.AddField("loginType", loginType);
            form.AddField("email", email);
            form.AddField("subject", subject);
            form.AddField("message", message);
            form.AddField("clientVersion", clientVersion);
            form.AddField("deviceModel", deviceModel);
            form.AddField("os", os);
            form.AddField("userGameId", userGameId);
            foreach (KeyValuePair<string, string> file in files)
            {
                string location = string.Format("{0}:{1}", file.Key, file.Value);
                using (Stream stream = VFS.OpenFile(location, FileMode.Open))
                using (StreamReader reader = new StreamReader(stream))
                {
                    form.AddField("file:" + location, reader.ReadToEnd());
                }
            }
            foreach (KeyValuePair<string, string> file in extraFiles)
            {
                form.AddField("file:" + file.Key, file.Value);
            }
            Instance.StartCoroutine(Send(form));
        }

        private static IEnumerator Send(WWWForm form)
        {
            using (WWW www = new WWW(Address, form))
            {
                yield return www;
                int code = string.IsNullOrEmpty(www.error) ? 200 : 0;
                if (OnCSRResponse != null)
                {
                    OnCSRResponse(code, www.text);
                }
            }
        }
    }
}
