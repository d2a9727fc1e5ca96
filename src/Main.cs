/*
 * Holds process-wide engine state: the started flag, the Steam wrapper, the lazily created
 * creator-pack library and the logger. Start and Stop share one lock and toggle the flag, so
 * Start's set-up runs once per activation. log4net is configured only on the first Start ever.
 */
using System;
using System.Text;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Steam;
using applog4net = Telmetra.StarDynasties.Engine.Diagnostics;
using log4net;
using System.IO;

using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Diagnostics;


namespace Telmetra.StarDynasties.Engine {
	public static class Main {
		private static object LockObj = new object();
		private static bool IsLoggingConfigured = false;
		private static bool _IsActive = false;
		public static readonly Version Version = new Version(0, 9, 12, 0, "");

		/// <summary>
		/// Steam calls go to a DummySteamWrapper until SetRef supplies another one.
		/// </summary>
		static Main() {
			SteamWrapper = new DummySteamWrapper();
		}

		public static bool IsActive {
			get {
				lock (Main.LockObj) {
					return _IsActive;
				}
			}
		}

		private static ILog Log;

		internal static CreatorPackLibrary CreatorPackLibrary { get; private set; }
		internal static ISteamworks SteamWrapper { get; private set; }
		/// <summary>
		/// The language of the texts in the config files, which hold English ones.
		/// </summary>
		internal static Language Language { get { return Language.English; } }

		public static void Start() {
			lock (LockObj) {
				if (!_IsActive) {
					// The flag is never reset, so a Start after Stop re-runs the library set-up
					// below but not the logging configuration.
					if (!IsLoggingConfigured) {
						log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(Parameters.GetString("General.LoggingConfigFile")));
						Log = LogManager.GetLogger(typeof(Main));
						IsLoggingConfigured = true;
					}

					EntityLibrary.Initialize();
					UI.ExtendedColorLibrary.Load();
					AutomaticTypeInitialization.EnsureInitialized();

					_IsActive = true;
					Log.Info("Started (" + Version.ToString() + ")");
				}
			}
		}

		public static void SetRef(ISteamworks steamworks) {
			SteamWrapper = steamworks;
		}

		public static void Stop() {
			lock (LockObj) {
				Game.OnMainStop();
				_IsActive = false;
				// Log stays null if Stop runs before any Start.
				if(Log != null)
					Log.Info("Stopped");
			}
		}

		/// <summary>
		/// Created on first call; later calls reuse it, and Stop does not clear it.
		/// </summary>
		internal static void EnsureCreatorPackLibraryLoaded() {
			if (CreatorPackLibrary == null) {
				CreatorPackLibrary = new CreatorPackLibrary();
			}
		}
	}
}
