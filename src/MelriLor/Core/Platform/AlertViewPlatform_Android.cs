/*
 * Drives a Java-side alert dialog through one AndroidJavaObject, forwarding each
 * IAlertViewPlatform call by method name. Initialise creates that object, so it must run before
 * Show, IsVisible or Hide. Dispose releases it and clears the field, so any call after Dispose
 * meets a null reference.
 */
using UnityEngine;

namespace MelriLor.Core.Platform
{
    /// <summary>
    /// Alert view platform_ android.
    /// This is an Android implementation of Alert view platform.
    /// </summary>
    public class AlertViewPlatform_Android : IAlertViewPlatform 
    {
        private AndroidJavaObject m_javaObject;

        public AlertViewPlatform_Android()
        {
        }

        public void Initialise(string messageReceiver)
        {
            m_javaObject = new AndroidJavaObject("com.melrilor.AlertView");
            // The Java Initialise receives the receiver name together with the fixed callback name
            // OnAlertResponse.
            m_javaObject.Call("Initialise", new object[] { messageReceiver, "OnAlertResponse" });
        }

        public void Show(string title, string message, string button0, string button1, string button2, bool displayAlways)
        {
            m_javaObject.Call("Show", new object[] { title, message, button0, button1, button2, displayAlways });
        }

        public bool IsVisible()
        {
            return m_javaObject.Call<bool>("IsVisible");
        }

        public void Hide()
        {
            m_javaObject.Call("Hide");
        }

        public void Dispose()
        {
            m_javaObject.Dispose();
            m_javaObject = null;
        }
    }
}
