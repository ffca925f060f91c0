/*
 * Holds device and build facts as read-only properties that subclasses fill once in their
 * constructors, and Parameters picks the Android subclass or the stub and reads through these
 * getters. The Android subclass takes the package name from the application context and the other
 * values from static Java methods. Values set in a constructor are therefore fixed once the object
 * is built.
 */
using UnityEngine;

namespace MelriLor.Core.Platform
{
    /// <summary>
    /// Parameters platform.
    /// This is the base implementation of the parameters platform.
    /// </summary>
    public class ParametersPlatform
    {
        public ParametersPlatform()
        { }

        public string AppVersion { get; protected set; }
        public string AppVersionCode { get; protected set; }
        public string BundleIdentifier { get; protected set; }
        public string Carrier { get; protected set; }
        public string DeviceName { get; protected set; }
        public string DeviceShortName { get; protected set; }
        public string DeviceType { get; protected set; }
        public bool IsTablet { get; protected set; }
        public string Language { get; protected set; }
        public string Locale { get; protected set; }
        public string Script { get; protected set; }
        public string PreferredLanguage { get; protected set; }
        public string OS { get; protected set; }
        public string OsVersion { get; protected set; }
        public string UDID { get; protected set; }
        /// <summary>
        /// Unlike the other properties it has a public setter, so Parameters.SecurityScore can
        /// overwrite it after construction.
        /// </summary>
        public int SecurityScore { get; set; }
    }

    public class ParametersPlaform_Android : ParametersPlatform
    {
        public ParametersPlaform_Android() : base()
        {
            // Each using block disposes its Java reference when it ends, innermost first, after
            // the package name has been copied into a managed string.
            using (AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject joActivity = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (AndroidJavaObject context = joActivity.Call<AndroidJavaObject>("getApplicationContext"))
                    {
                        this.BundleIdentifier = context.Call<string>("getPackageName");
                    }
                }
            }

            // Each value below comes from its own synchronous static call made once here, and
            // later reads return the stored copies.
            using (AndroidJavaClass jcParameters = new AndroidJavaClass("com.melrilor.Parameters"))
            {
                this.AppVersion = jcParameters.CallStatic<string>("getBundleVersion");
                this.AppVersionCode = jcParameters.CallStatic<string>("getBundleVersionInternal");
                this.Carrier = jcParameters.CallStatic<string>("getCarrier");
                // A null or empty carrier is replaced by UnknownParamString, so this property is
                // never null or empty on Android.
                if (string.IsNullOrEmpty(this.Carrier))
                {
                    this.Carrier = Parameters.UnknownParamString;
                }
                this.DeviceName = jcParameters.CallStatic<string>("getDevice");
                this.DeviceShortName = jcParameters.CallStatic<string>("getDeviceShort");
                // DeviceType is derived from the same IsTablet query as the next line: true gives
                // tablet and false gives phone.
                this.DeviceType = jcParameters.CallStatic<bool>("IsTablet") == true ? "tablet" : "phone";
                this.IsTablet = jcParameters.CallStatic<bool>("IsTablet");
                this.Language = jcParameters.CallStatic<string>("getDefaultLanguage");
                this.Locale = jcParameters.CallStatic<string>("getLocale");
                this.OS = "android";
                this.OsVersion = jcParameters.CallStatic<string>("getSdkVersion");
                this.UDID = jcParameters.CallStatic<string>("getAndroidId");
                this.SecurityScore |= Parameters.UnknownParamInt;
            }
        }
    }
}
