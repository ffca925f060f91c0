using System;

namespace MelriLor.Core.Platform
{
    /// <summary>
    /// Platform overlay web view.
    /// </summary>
    public interface IWebViewPlatform
    {
        void Show();
        void Hide();
        void Load(Uri url);
        void ScrollEnabled(bool enabled);
    }
}
