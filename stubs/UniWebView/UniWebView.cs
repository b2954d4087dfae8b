// Stand-in for UniWebView (onevcat's in-app web view plugin): there is no web view here, so it
// opens nothing. Load answers on the next frame that the page did not load; Show and Hide call
// their finish action at once.
using System;
using System.Collections.Generic;
using StubSupport;
using UnityEngine;

public enum UniWebViewTransitionEdge
{
    None,
}

public class UniWebViewMessage
{
    public string path;
    public Dictionary<string, string> args = new Dictionary<string, string>();
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;

    public string url;
    public bool toolBarShow;

    public void CleanCache()
    {
    }

    public void HideToolBar(bool animate)
    {
        toolBarShow = false;
    }

    public void SetHorizontalScrollBarShow(bool show)
    {
    }

    public void Load()
    {
        string loadedUrl = url;
        PluginCallbacks.Post(delegate
        {
            // Nothing is reported to a web view that was destroyed meanwhile.
            if (this != null && OnLoadComplete != null)
            {
                OnLoadComplete(this, false, "No web view to load " + loadedUrl);
            }
        });
    }

    public void Show(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
    {
        if (finishAction != null)
        {
            finishAction();
        }
    }

    public void Hide(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
    {
        if (finishAction != null)
        {
            finishAction();
        }
    }
}
