// Stand-in for the engine's Application, Time, Screen, SystemInfo and Debug: plain settable values.
namespace UnityEngine {
	using System;
	using System.Diagnostics;
	using System.IO;

	public static class Application {
		public static bool isEditor { get; set; }

		public static string temporaryCachePath {
			get { return Path.Combine(Path.GetTempPath(), "UnityEngineCache"); }
		}

		/// <summary>
		/// No browser here: the url is printed and kept.
		/// </summary>
		public static string openedUrl { get; private set; }

		public static void OpenURL(string url) {
			openedUrl = url;
			Console.WriteLine("OpenURL: " + url);
		}
	}

	public static class Time {
		private static readonly Stopwatch s_Clock = Stopwatch.StartNew();

		static Time() {
			timeScale = 1.0f;
		}

		public static float timeScale { get; set; }

		/// <summary>
		/// Game time: each frame adds its time times timeScale.
		/// </summary>
		public static float time { get; internal set; }

		public static float realtimeSinceStartup {
			get { return (float) s_Clock.Elapsed.TotalSeconds; }
		}
	}

	public static class Screen {
		static Screen() {
			width = 1280;
			height = 720;
			dpi = 320;
		}

		public static int width { get; set; }
		public static int height { get; set; }
		public static float dpi { get; set; }
	}

	public enum ScreenOrientation {
		Portrait,
		Landscape
	}

	public static class SystemInfo {
		static SystemInfo() {
			deviceUniqueIdentifier = "device-" + Environment.MachineName;
		}

		public static string deviceUniqueIdentifier { get; set; }
	}

	public static class Debug {
		public static void LogError(object message) {
			Console.WriteLine("Error: " + message);
		}

		public static void LogWarning(object message) {
			Console.WriteLine("Warning: " + message);
		}
	}
}
