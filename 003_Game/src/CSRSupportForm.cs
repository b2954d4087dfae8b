/*
 * Runs the in-game support contact flow through a UniWebView. Start opens a hosted contact page,
 * passing the current language and a URL-escaped JSON payload. A submitCSR message from the page
 * copies the form fields into this component, destroys the view and sends them to the game server
 * with client and device details. A close message, or the view asking to close, unloads the CSR
 * scene instead. The response code then picks the success or failure notice, and a failed page
 * load shows a communication error.
 */
using UnityEngine;
using javax.json;
using UnityCommon.Singleton;
using UnityEngine.SceneManagement;
using System.Security.Cryptography;
using Game;

public class CSRSupportForm : MonoBehaviour {

	/// <summary>
	/// Cleared to null whenever the view is destroyed.
	/// </summary>
	private UniWebView _webView;
	public CSRNotification notification;
    public CSRNotification notificationFail;
    public CSRNotification notificationCommFail;
    public CSRProgress progress;

    /// <summary>
    /// Fields from the last submitCSR message; they are kept so TryAgain can resend them unchanged.
    /// </summary>
    private string name = string.Empty;
    private string email = string.Empty;
    private string supportID = string.Empty;
    private string subject = string.Empty;
    private string category = string.Empty;
    private string contents = string.Empty;
    private string displayName = string.Empty;
    private string level = string.Empty;
    private string loginType = string.Empty;

    void Start()
    {
    	VisitContactPage ();
    }

    public void VisitContactPage()
	{
        // Clears any earlier communication-error notice before the page is loaded again.
        this.notificationCommFail.Hide();

        string url = string.Format("https://support.example/contact/contact2.html?lang={0}&data={1}", 
			SingletonBehaviour<Localization.QUANEROLocalizationGlobal>.Instance.manager.CurrentLanguageString ,WWW.EscapeURL(makeWebFunction()));
        _webView = CreateWebView();
        _webView.CleanCache();
        _webView.url = url;
        _webView.OnReceivedMessage += OnReceivedMessage;
        _webView.OnLoadComplete += webView_OnLoadComplete;
        _webView.OnWebViewShouldClose += webView_OnWebViewShouldClose;
        _webView.HideToolBar(false);
        _webView.SetHorizontalScrollBarShow(false);
        _webView.Load();
        _webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
    }
    /// <summary>
    /// The builder gets no fields, so the payload serializes as an object with no members.
    /// </summary>
    private string makeWebFunction()
    {
    	var factory = new JsonBuilderFactory();
		JsonObjectBuilder builder = factory.createObjectBuilder();
		return builder.build().toString();
    }

    void webView_OnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        // Unsubscribing first means only the first load result is handled.
        webView.OnLoadComplete -= webView_OnLoadComplete;

        if (!success)
        {
            webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
            Destroy(webView);
            this._webView = null;
            this.notificationCommFail.Show("CSR_COMM_ERROR");
        }
    }
    private bool webView_OnWebViewShouldClose(UniWebView webView)
    {
        // Returning true accepts the close, and the scene is then unloaded just as for the page's
        // close message.
        webView.OnWebViewShouldClose -= webView_OnWebViewShouldClose;

        webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
        Destroy(webView);
        _webView = null;

        Return();
        return true;
    }
    private void Send() {
		// The callback is registered before sending so the response reaches OnCSRResponse. The
		// version string follows version, "v", build, then revision in parentheses, e.g.
		// 1.0v12(7).
		UnityCommon.CSRSupport.OnCSRResponse = OnCSRResponse;
		this.progress.Show();
        GameServerState.SendCSRData(name,category,
            displayName,
            level,
            loginType,
            supportID, email, subject, contents, string.Format("{0}v{1}({2})",
                ClientVersion.GetClientVersionString(), ClientVersion.GetClientBuild(), ClientVersion.Revision),
            SystemInfo.deviceModel,
            SystemInfo.operatingSystem);
    }

    private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
    {
        if (message.path == "submitCSR")
        {
            this.name = message.args["name"];
            this.email = message.args["email"];
            this.supportID = message.args["supportID"];
            this.subject = message.args["subject"];
            this.category = message.args["category"];
            this.contents = message.args["message"];
            this.displayName = message.args["displayName"];
            this.level = message.args["level"];
            this.loginType = message.args["loginType"];

            // The view is gone before sending, so a failed send is retried through TryAgain with
            // the stored fields.
            webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
            Destroy(webView);
            this._webView = null;

            Send();
        }
        else if (message.path == "close")
        {
            webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
            Destroy(webView);
            _webView = null;

            Return();
        }
    }
    private UniWebView CreateWebView()
    {
        // An existing object named WebView is reused, and a new UniWebView component is added to
        // it on each call.
        var obj = GameObject.Find("WebView");
        if (obj == null)
        {
            obj = new GameObject("WebView");
        }
        var webView = obj.AddComponent<UniWebView>();
        webView.toolBarShow = true;
        return webView;
    }

    private void OnCSRResponse(int responseCode, string request)
    {
    	this.progress.Hide();
        // Only code 200 counts as success; any other value, including other 2xx codes, shows the
        // failure notice.
        if (responseCode == 200)
        {
            this.notification.Show("CSR_SUBMIT_SUCCESS");
        }
        else
        {
            this.notificationFail.Show("CSR_SUBMIT_FAIL");
        }
    }

    public void TryAgain()
    {
        Send();
    }

    public void Return()
    {
        SceneManager.UnloadSceneAsync("CSR");
    }

	/// <summary>
	/// Builds a support URL from the localized SUPPORT_URL with escaped user ID, build, device and
	/// OS parameters, then opens it in the notifications web view.
	/// </summary>
	public void WebForm()
	{
		string url = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ("SUPPORT_URL");
		url = url + "?supportId=" + WWW.EscapeURL (GameServerState.Instance.userGameID);
		url = url + "&version=" + WWW.EscapeURL(ClientVersion.GetClientBuild());
		url = url + "&deviceType=" + WWW.EscapeURL(SystemInfo.deviceModel);
		url = url + "&os=" + WWW.EscapeURL(SystemInfo.operatingSystem);

        Debug.Log("PLACEHOLDER: Contact Support.");

        SOLVEDEXNotifications.showWebview(url);
	}
}
