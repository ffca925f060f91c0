using System;

namespace MelriLor.Core.Platform
{
    /// <summary>
    /// Web view stub.
    /// </summary>
    class WebView_Stub : IDisposable, IWebViewPlatform
    {
        /// <summary>
        /// Used where no native web view exists. Each member does nothing, so no load, close or
        /// error callback fires from here.
        /// </summary>
        public WebView_Stub()
        {
        }

        /// <summary>
        /// Show this instance.
        /// </summary>
        public void Show() 
        {
        }

        /// <summary>
        /// Hide this instance.
        /// </summary>
        public void Hide() 
        {
        }
        
        /// <summary>
        /// Load the specified url.
        /// </summary>
        /// <param name="url">URI address of the website.</param>
        public void Load(Uri url)
        {
        }

        /// <summary>
        /// Present only to satisfy IWebViewPlatform.
        /// </summary>
        public void ScrollEnabled(bool enabled)
        {
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
		{
        }
    }
}
