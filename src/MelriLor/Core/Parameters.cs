using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Core.Platform;

namespace MelriLor.Core
{
	/// <summary>
	/// This object returns information about the installation and devices capabilities.
	/// Use this object for reporting or for scaling certain coding characteristics like frame rate.
	/// This object should not be confused with Params objects, which are lists of settings for an object such as scenessetting
	/// will also be different per device profile (ipad_retina,ipad_mini,etc) while parameters object parameters will always be read 
	/// from the device capabilities
	/// </summary>
	public class Parameters
	{
		/// <summary>
		/// KeyValueStorage keeps the session count under this key across launches.
		/// </summary>
		private const string SessionCountKey = "param:sc";

        /// <summary>
        /// Fallbacks for values the platform cannot supply.
        /// </summary>
        public static readonly int UnknownParamInt = 0;
        public static readonly string UnknownParamString = "unknown";

        private ParametersPlatform m_parameters;

        private ProjectConfig m_projectConfig;

        private static Parameters s_instance;

		/// <summary>
		/// Initializes a new instance of the <see cref="Core.Parameters"/> class.
		/// </summary>
		protected Parameters()
		{
			// Runs on the first use of Instance, so the first read of any device property also
			// counts a session.
			if (m_projectConfig == null) m_projectConfig = Resources.Load("ProjectConfig") as ProjectConfig;

            m_parameters = UnityEngine.Application.platform == RuntimePlatform.Android ? new ParametersPlaform_Android() : new ParametersPlatform_Stub();

			// Increment the session count and subscribe to application pause events to recognise new sessions
			SessionCount++;
			// Counts one session per resume. A pause event with paused set to true is ignored.
			Application.ApplicationPaused += delegate(bool paused) 
			{
				if(!paused)
					SessionCount++;
			};
		}

		/// <summary>
		/// Gets the name of this application as defined by the config object.
		/// </summary>
		public static string AppName
		{ 
			get { return Instance.m_projectConfig.AppName; }
		}

		/// <summary>
		/// Gets the short name of this application, such as a directory path.
		/// </summary>
		public static string AppShortName
		{ 
			get { return Instance.m_projectConfig.AppShortName; }
		}

		/// <summary>
		/// Gets the application version namer or semantic version e.g 1.0.0
		/// </summary>
		public static string AppVersion
		{ 
			get { return Instance.m_parameters.AppVersion; }
		}

		/// <summary>
        /// Gets the bundle identifier name i.e. the package name for Android or the bundle string for iOS.
		/// </summary>
		public static string BundleIdentifier
		{ 
			get { return Instance.m_parameters.BundleIdentifier; }
		}

		/// <summary>
		/// Gets the application internal version code that will always be sequential.
		/// </summary>
		public static string AppVersionCode
		{ 
			get { return Instance.m_parameters.AppVersionCode; }
		}

		/// <summary>
		/// Gets the build number.
		/// </summary>
		public static string BuildNumber
		{ 
			get { return Instance.m_projectConfig.BuildNumber; }
		}

		/// <summary>
		/// Gets the build time.
		/// </summary>
		public static string BuildTime
		{ 
			get { return Instance.m_projectConfig.BuildTime; }
		}

		/// <summary>
		/// Gets the iPhone/iPad iTunes application store project id.
		/// </summary>
		public static string iTunesApplicationId
		{ 
			get { return Instance.m_projectConfig.iTunesApplicationIdentifier; }
		}

		/// <summary>
		/// Gets the Google Play application store project id.
		/// </summary>
		public static string GooglePlayProjectId
		{ 
			get { return Instance.m_projectConfig.GooglePlayProjectIdentifier; }
		}

		/// <summary>
		/// Gets the carrier.
		/// </summary>
		public static string Carrier
		{ 
			get { return Instance.m_parameters.Carrier; }
		}

		/// <summary>
		/// Gets the name of the device.
		/// </summary>
		public static string DeviceName
		{ 
			get { return Instance.m_parameters.DeviceName; }
		}

		/// <summary>
		/// Gets the name of the device short.
		/// </summary>
		public static string DeviceShortName
		{ 
			get { return Instance.m_parameters.DeviceShortName; }
		}

		/// <summary>
		/// Gets the type of the device.
		/// </summary>
		public static string DeviceType
		{ 
			get { return Instance.m_parameters.DeviceType; }
		}

		/// <summary>
		/// Gets a value indicating whether the device is a tablet or a phone.
		/// </summary>
		public static bool IsTablet
		{ 
			get { return Instance.m_parameters.IsTablet; }
		}

		/// <summary>
		/// Gets the language.
		/// </summary>
		public static string Language
		{ 
			get { return Instance.m_parameters.Language; }
		}

		/// <summary>
		/// Gets the locale.
		/// </summary>
		public static string Locale
		{ 
			get { return Instance.m_parameters.Locale; }
		}

		/// <summary>
		/// Gets the script.
		/// </summary>
		public static string Script
		{ 
			get { return Instance.m_parameters.Script; }
		}

		/// <summary>
		/// Gets the preferred language.
		/// </summary>
		public static string PreferredLanguage
		{ 
			get { return Instance.m_parameters.PreferredLanguage; }
		}

		/// <summary>
		/// Gets the OS.
		/// </summary>
		public static string OS
		{ 
			get { return Instance.m_parameters.OS; }
		}

		/// <summary>
		/// Gets the OS version.
		/// </summary>
		public static string OsVersion
		{ 
			get { return Instance.m_parameters.OsVersion; }
		}

		/// <summary>
		/// Gets the session count.
		/// </summary>
		public static int SessionCount
		{
			get
			{
				// Reads storage directly, without touching Instance, so this does not create the
				// instance. A missing key yields 0, so the first launch ends with a count of 1.
				return KeyValueStorage.GetValue(SessionCountKey, 0);
			}
			// Only the constructor and the resume handler change the count.
			private set
			{
				KeyValueStorage.SetValue(SessionCountKey, value);
			}
		}

		/// <summary>
        /// Gets the unique device identifier (UDID).
		/// </summary>
		public static string UDID
		{ 
			get { return Instance.m_parameters.UDID; }
		}

		public static int SecurityScore
		{
			get
			{
				return Instance.m_parameters.SecurityScore;
			}
			// Writes go to the platform object and are kept in memory only for this run.
			set
			{
				Instance.m_parameters.SecurityScore = value;
			}
		}

		/// <summary>
		/// Created lazily on first access. Every static property except SessionCount goes through
		/// here.
		/// </summary>
		private static Parameters Instance
		{
			get
			{
				if(s_instance == null)
				{
					s_instance = new Parameters();
				}

				return s_instance;
			}
		}

		/// <summary>
		/// Writes the identifying values, UDID included, to the debug log. Script,
		/// PreferredLanguage, SessionCount and SecurityScore are left out.
		/// </summary>
		public static void LogAll()
		{
            string logString = string.Format("Paramaters: AppName: {0}, AppShortName: {1}, AppVersion: {2}, AppVersionCode: {3}, BuildNumber: {4}, BuildTime: {5}, Carrier: {6}, DeviceName: {7}, DeviceShortName: {8}, DeviceType: {9}, IsTablet: {10}, Language: {11}, Locale: {12}, OS: {13}, OsVersion: {14}, UDID: {15}",
				AppName, AppShortName, AppVersion, AppVersionCode, BuildNumber, BuildTime, Carrier, DeviceName, DeviceShortName, DeviceType, IsTablet, Language, Locale, OS, OsVersion, UDID);

            Log.Debug(logString);
		}
	}
}
