/*
 * Answers the upgrade error with one native alert, created on first use and initialised with this
 * GameObject's name, and opens URL when the alert reports a button.
 */
using MelriLor.Core.Platform;
using UnityEngine;

namespace MelriLor.PCubed.AppIntegration
{
    /// <summary>
    /// Answers Error.OldAppVersion: a native alert asks the player to upgrade, and its button opens
    /// URL (the store page).
    /// </summary>
    public class ForceUpgradeHandler : MonoBehaviour
    {
        public string Title;
        public string Body;
        public string Button;
        public string URL;

        private IAlertViewPlatform m_alertView;

        public void HandleUpgradeError(Request request)
        {
            if (m_alertView == null)
            {
                m_alertView = UnityEngine.Application.platform == RuntimePlatform.Android ? (IAlertViewPlatform)new AlertViewPlatform_Android() : new AlertViewPlatform_Stub();
                m_alertView.Initialise(gameObject.name);
            }

            // A repeat error while the alert is up shows nothing new, so only one alert is open at
            // a time.
            if (!m_alertView.IsVisible())
            {
                m_alertView.Show(Title, Body, Button, null, null, true);
            }
        }

        private void OnAlertResponse(string button)
        {
            // Opens URL whatever button string arrives.
            UnityEngine.Application.OpenURL(URL);
        }
    }
}
