// The host of the example start, doing Unity's part and no more: it sets the stand-in's folders and network
// state, builds the first scene's object inactive (so its fields are set before Awake, as a scene loads them),
// activates it, runs frames and prints the log and the screen's texts, until the game's main script has
// started, the program quits, or the time limit passes.
// Usage: Host.exe <project folder> <persistent folder> <CDN url>
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

static class Host
{
	const string MainName = "MainScript", MainScriptPath = "assets/scripts/mainscript";
	const double TimeLimit = 60;

	static int Main(string[] args)
	{
		Application.streamingAssetsPath = Path.Combine(Path.GetFullPath(args[0]), "StreamingAssets");
		Resources.path = Path.Combine(Path.GetFullPath(args[0]), "Resources");
		Application.persistentDataPath = Path.GetFullPath(args[1]);
		Directory.CreateDirectory(Application.persistentDataPath);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		bool quit = false;
		Application.quitting += () => quit = true;

		var scene = new GameObject("GameRoot");
		scene.SetActive(false);
		var config = scene.AddComponent<Config>();
		config.UseUpdateAsset = true;
		config.PlatformType = 0;
		var loading = scene.AddComponent<LoadingScript>();
		loading.Url = args[2];
		loading.m_mainName = MainName;
		loading.m_mainScriptPath = MainScriptPath;
		loading.m_scriptsPath = new[] { MainScriptPath };
		loading.m_extension = ".x";
		scene.AddComponent<GameRoot>();
		scene.SetActive(true);

		var clock = Stopwatch.StartNew();
		double last = 0;
		string shown = "";
		bool mainAdded = false;
		while (!quit && clock.Elapsed.TotalSeconds < TimeLimit)
		{
			Thread.Sleep(15);
			double now = clock.Elapsed.TotalSeconds;
			Engine.RunFrame((float)(now - last));
			last = now;
			string screen = ScreenTexts();
			if (screen != shown) Console.WriteLine("[screen] " + ((shown = screen).Length > 0 ? screen : "(no text)"));
			// The main script's Start runs in the frame after LoadingScript adds it.
			if (mainAdded) return 0;
			mainAdded = scene.GetComponent(MainName) != null;
		}
		Console.WriteLine(quit ? "The program quit." : "The time limit passed before the main script started.");
		return 1;
	}

	// The texts of the labels shown under the UI root (the loading screen and the dialog).
	static string ScreenTexts()
	{
		GameObject root = GameObject.Find("UIRoot");
		if (root == null) return "";
		return string.Join(" | ", root.GetComponentsInChildren<UILabel>().Select(l => l.text).Where(t => !string.IsNullOrEmpty(t)));
	}
}
