using System;
using UnityEngine;

namespace MelriLor.Core.Platform
{
    /// <summary>
    /// Load only fetches a page; Show must be called to make it visible. URLs are passed as
    /// Uri.OriginalString, i.e. exactly as written.
    /// </summary>
    class WebView_Android : IDisposable, IWebViewPlatform
    {
        /// <summary>
        /// Released in Dispose. "remove" must be called on it first, because the reference cannot
        /// be used once it is disposed.
        /// </summary>
        private AndroidJavaObject m_javaObject;

        /// <summary>
        /// The last three arguments name the close, load and error callbacks on messageObject.
        /// </summary>
        public WebView_Android(string messageObject)
        {
            // Create java object
            m_javaObject = new AndroidJavaObject("com.melrilor.web.WebView");
            // Call initialise around the java object.
            m_javaObject.Call<bool>("Initialise", new object[] { messageObject, "OnWebViewClosed", "OnWebViewLoaded", "OnWebViewError" });
		}

        /// <summary>
        /// Show this instance.
        /// </summary>
        public void Show()
        {
            // Set platform visible state to visible
            m_javaObject.Call("SetVisible", new object[] { true });
        }

        /// <summary>
        /// Hide this instance.
        /// </summary>
        public void Hide()
        {
            // Hide the WebView platform
            m_javaObject.Call("SetVisible", new object[] { false });
        }

        /// <summary>
        /// Load the specified url.
        /// </summary>
        /// <param name="url">URI address of the website.</param>
        public void Load(Uri url)
        {
            // Load the Url. Don't need to show the web view
            m_javaObject.Call("LoadWebsite", new object[] { url.OriginalString });
        }

        /// <summary>
        /// No-op on Android.
        /// </summary>
        public void ScrollEnabled(bool enabled)
        {
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            // Remove the WebView
            m_javaObject.Call("remove");
			// Dispose of the javaObject.
			m_javaObject.Dispose();
			// Nulled so that any later call throws instead of reaching a released object.
			m_javaObject = null;
		}
	}
}
