// Stand-in for Unity's Application, Debug, PlayerPrefs, Screen, Handheld and Resources. The paths, the
// platform and the network state are settable by the host; Resources.path is the folder that
// Resources.Load reads <name>.json from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Unity's application services as plain settable state; OpenURL and PlayFullScreenMovie only
	/// log.
	/// </summary>
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event Action quitting;

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "persistent");
		public static string streamingAssetsPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
		public static bool isPlaying { get; set; } = true;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>
		/// Unlike a Unity player, the process does not end: this only sends OnApplicationQuit to
		/// live scripts and raises quitting.
		/// </summary>
		public static void Quit()
		{
			Engine.Quit();
			quitting?.Invoke();
		}

		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			lock (typeof(Application))
			{
				Console.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
				logMessageReceived?.Invoke(condition, stackTrace, type);
			}
		}
	}

	public static partial class Debug
	{
		public static void Log(object message) { Application.Log(message + "", "", LogType.Log); }
		public static void LogError(object message) { Application.Log(message + "", "", LogType.Error); }
		public static void LogException(Exception exception) { Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception); }
	}

	public static partial class PlayerPrefs
	{
		/// <summary>
		/// Kept in memory only, so unlike Unity's PlayerPrefs no value outlives the process.
		/// </summary>
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void DeleteAll() { values.Clear(); }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static partial class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

	public static partial class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Debug.Log("PlayFullScreenMovie " + path);
			return true;
		}
	}

	public static partial class Resources
	{
		public static string path { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Resources");

		/// <summary>
		/// Unlike Unity, only ScriptableObject types load, filled from JSON; other types or missing
		/// files give null.
		/// </summary>
		public static T Load<T>(string name) where T : Object
		{
			string file = Path.Combine(path, name + ".json");
			if (!typeof(ScriptableObject).IsAssignableFrom(typeof(T)) || !File.Exists(file)) return null;
			var asset = ScriptableObject.CreateInstance(typeof(T));
			Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(file), asset);
			asset.name = name;
			return (T)(Object)asset;
		}
	}
}
