using System;
using MelriLor.Core.Platform;

namespace MelriLor.Core
{
    /// <summary>
    /// In-app browser overlay: the native web view on Android, the stub elsewhere. Load, close and
    /// error are reported to messageObject's OnWebViewLoaded, OnWebViewClosed and OnWebViewError.
    /// </summary>
    public class WebView
    {
        private readonly IWebViewPlatform m_platform;

        public WebView(string messageObject)
        {
            m_platform = UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ? new WebView_Android(messageObject) : new WebView_Stub();
        }

        public void Load(Uri url)
        {
            m_platform.Load(url);
        }

        public void Show()
        {
            m_platform.Show();
        }
    }
}
