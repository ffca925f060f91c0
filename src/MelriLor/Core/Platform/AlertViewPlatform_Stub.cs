using UnityEngine;

namespace MelriLor.Core.Platform
{
    /// <summary>
    /// Alert view platform_ stub.
    /// This is a stub platform implmentation of an alert view for when not running on a platform. E.g Unity editor.
    /// </summary>
    public class AlertViewPlatform_Stub : IAlertViewPlatform 
    {
        /// <summary>
        /// For runs off the device, such as in the editor. Every call is a no-op.
        /// </summary>
        public AlertViewPlatform_Stub()
        {
        }

        public void Initialise(string messageReceiver)
        {
        }

        public void Show(string title, string message, string button0, string button1, string button2, bool displayAlways)
        {
        }

        /// <summary>
        /// Always false, since no dialog is ever shown.
        /// </summary>
        public bool IsVisible()
        {
            return false;
        }

        public void Hide()
        {
        }
    }
}
