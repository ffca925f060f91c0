/*
 * Fills the parameters with placeholders so callers off-device get values instead of nulls.
 * Strings become UnknownParamString, IsTablet is false and SecurityScore is UnknownParamInt.
 */
using UnityEngine;

namespace MelriLor.Core.Platform
{
	public class ParametersPlatform_Stub : ParametersPlatform
	{
		public ParametersPlatform_Stub() : base()
		{
            this.AppVersion = Parameters.UnknownParamString;
            this.AppVersionCode = Parameters.UnknownParamString;
            this.BundleIdentifier = Parameters.UnknownParamString;
            this.Carrier = Parameters.UnknownParamString;
            this.DeviceName = Parameters.UnknownParamString;
            this.DeviceShortName = Parameters.UnknownParamString;
            this.DeviceType = Parameters.UnknownParamString;
            this.IsTablet = false;
            // Language is the only field taken from the running system, as the name text of
            // systemLanguage, so it can differ between machines while the rest stay constant.
            this.Language = Application.systemLanguage.ToString();
            this.Locale = Parameters.UnknownParamString;
            this.Script = Parameters.UnknownParamString;
            this.PreferredLanguage = Parameters.UnknownParamString;
            this.OS = Parameters.UnknownParamString;
            this.OsVersion = Parameters.UnknownParamString;
            this.UDID = Parameters.UnknownParamString;
            this.SecurityScore = Parameters.UnknownParamInt;
        }
	}
}
