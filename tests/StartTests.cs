/*
 * Starts the game the way the host does and follows it frame by frame. Each test makes a temp
 * persistent folder and a text copy of the project's StreamingAssets, points Resources at the
 * project, and serves the remote version file and packs from a local Cdn. Boot assembles the scene
 * object while it is inactive and then activates it. RunUntil steps Engine frames while download
 * threads run in real time. Progress is read from "ActionRecord" log lines, from the label texts
 * under UIRoot and from the UIPopDialog singleton, whose buttons are clicked by calling their
 * listeners directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The game's scripts for these tests: the test assembly itself is the script bundle LoadingScript loads.
public class StartMain : MonoBehaviour { void Start() { UnityEngine.Debug.Log("StartMain started"); } }
public class StartOther : MonoBehaviour { }

// The start as the host runs it: GameRoot and LoadingScript on one scene object, the project's
// StreamingAssets (copied) and Resources, nginx on 127.0.0.1 as the CDN.
public class StartTests : IDisposable
{
	/// <summary>
	/// Found by walking up from the test binary's folder to the first folder that holds
	/// Game.csproj.
	/// </summary>
	static readonly string Project = FindProject(AppDomain.CurrentDomain.BaseDirectory);
	readonly string dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
	readonly Cdn cdn = new Cdn();
	readonly List<string> log = new List<string>(), screens = new List<string>();
	bool quit;
	GameObject scene;
	LoadingScript loading;

	public StartTests()
	{
		Engine.Reset();
		// The singletons outlive the scene that Engine.Reset clears; the record of unpacked files is loaded once.
		typeof(UILoading).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(UIPopDialog).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(AssetPackManagerEx).GetField("_decodeExistFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// G_Hash_Data holds the parsed app.ini and is static, so it is nulled here so that each
		// test parses its own.
		GameRoot.G_Hash_Data = null;
		PlayerPrefs.DeleteAll();
		// The network counts as reachable unless a test switches it off.
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(dir, "persistent")).FullName;
		Application.streamingAssetsPath = Path.Combine(dir, "streaming");
		string source = Path.Combine(Project, "StreamingAssets");
		// Files are copied as text, keeping their paths relative to StreamingAssets; the Substring
		// drops the leading separator.
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			Write(Streaming(file.Substring(source.Length + 1)), File.ReadAllText(file));
		Resources.path = Path.Combine(Project, "Resources");
		Application.logMessageReceived += OnLog;
		Application.quitting += OnQuit;
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		Application.quitting -= OnQuit;
		Engine.Reset();
		cdn.Dispose();
		Directory.Delete(dir, true);
	}

	/// <summary>
	/// TrimEnd('/') keeps GetDirectoryName from returning the same folder when the path ends in a
	/// slash.
	/// </summary>
	static string FindProject(string d) { return File.Exists(Path.Combine(d, "Game.csproj")) ? d : FindProject(Path.GetDirectoryName(d.TrimEnd('/'))); }
	void OnLog(string text, string stack, LogType type) { lock (log) log.Add(text); }
	void OnQuit() { quit = true; }
	string Streaming(string path) { return Path.Combine(Application.streamingAssetsPath, path); }
	string Persistent(string path) { return Path.Combine(Application.persistentDataPath, path); }
	static void Write(string file, string text) { Directory.CreateDirectory(Path.GetDirectoryName(file)); File.WriteAllText(file, text); }
	bool Logged(string text) { lock (log) return log.Any(l => l.Contains(text)); }
	/// <summary>
	/// "ActionRecord OpenApp" gives "OpenApp": the second word of every log line that starts with
	/// that prefix.
	/// </summary>
	string[] Records() { lock (log) return log.Where(l => l.StartsWith("ActionRecord ")).Select(l => l.Split(' ')[1]).ToArray(); }

	// The CDN's version file for platform 0: its header (game version, old game version, more tags), then packs.
	void Remote(string game, string old = "1.0.0", string tags = "", params string[] packs)
	{
		// The game version goes into both GameVersion and HighVersion, old goes into OldVersion,
		// and any extra tags close the header.
		cdn.Write("assets/0/version.ini", PackBuilder.VersionFile("<Version>1.0.1</Version><GameVersion>" + game + "</GameVersion><OldVersion>" +
			old + "</OldVersion><HighVersion>" + game + "</HighVersion>" + tags, packs));
	}

	// The host's scene object: Config, LoadingScript (set further by the test) and GameRoot, then activated.
	void Boot(Action<LoadingScript> set = null)
	{
		scene = new GameObject("GameRoot");
		// Components added to an inactive object do not wake yet, so Config and the LoadingScript
		// fields, including those the callback sets, are in place before anything starts. GameRoot
		// is added last, and activation then starts them all.
		scene.SetActive(false);
		scene.AddComponent<Config>().UseUpdateAsset = true;
		loading = scene.AddComponent<LoadingScript>();
		loading.Url = cdn.Url;
		loading.m_mainName = "StartMain";
		loading.m_mainScriptPath = "assets/scripts/main";
		loading.m_scriptsPath = new[] { loading.m_mainScriptPath };
		loading.m_extension = ".x";
		set?.Invoke(loading);
		scene.AddComponent<GameRoot>();
		scene.SetActive(true);
	}

	// Runs frames of 0.05 s (with real time for the download threads) until done; keeps what the screen shows.
	void RunUntil(Func<bool> done)
	{
		var clock = Stopwatch.StartNew();
		while (!done())
		{
			// Fails after 20 seconds of real time and prints the whole log.
			Assert.True(clock.Elapsed.TotalSeconds < 20, "Timed out. Log:\n" + string.Join("\n", log));
			Engine.RunFrame(0.05f);
			Thread.Sleep(2);
			string shown = Screen();
			// Only changes are kept, so screens lists each text the screen showed, once per
			// appearance.
			if (shown != screens.LastOrDefault()) screens.Add(shown);
		}
	}

	// The texts of the labels shown under the UI root (the loading screen and the dialog).
	static string Screen()
	{
		GameObject root = GameObject.Find("UIRoot");
		return root == null ? "" : string.Join(" | ", root.GetComponentsInChildren<UILabel>().Select(l => l.text).Where(t => !string.IsNullOrEmpty(t)));
	}

	static UIPopDialog Dialog { get { return UIPopDialog.Instance; } }
	/// <summary>
	/// The left entry is null when the left button is hidden.
	/// </summary>
	static string[] DialogTexts() { return new[] { Dialog.tipsLabel.text, Dialog.leftButton.gameObject.activeSelf ? Dialog.leftLabel.text : null, Dialog.rightLabel.text }; }
	static void Click(UIButton button) { UIEventListener.Get(button.gameObject).onClick(button.gameObject); }
	static UILabel Tips { get { return UILoading.Instance._panel.transform.Find("Center/(Label)tips_label").GetComponent<UILabel>(); } }

	[Fact]
	public void GameRootReadsAppIniRecordsOpenAppAndHandsOverToLoadingScript()
	{
		// A comment line, a valid pair, a line without "=", and a key with spaces. Two entries are
		// expected, with the spaces dropped from "down open limit" and its 0 read as false.
		File.WriteAllText(Streaming("app.ini"), "/* speed */\ndownloadsp=70\nno equals sign\ndown open limit = 0\n");
		Remote("1.0.0");
		Boot();
		// LoadingScript starts disabled; GameRoot enables it after reading app.ini.
		Assert.False(loading.enabled);
		RunUntil(() => loading.enabled);
		Assert.Equal(2, GameRoot.G_Hash_Data.Count);
		Assert.Equal(70, GameConfig.GetInt("downloadsp", 50));
		Assert.False(GameConfig.GetBool("downopenlimit", true));
		Assert.Equal(new[] { "OpenApp" }, Records());
		UILoading ui = UILoading.Instance;
		Assert.True(ui._panel.activeSelf);
		Assert.Same(UILoading._root.transform, ui._panel.transform.parent);
		Assert.Same(ui._font, Tips.bitmapFont);
		Assert.Same(ui._atlas, ui._panel.GetComponentInChildren<UISprite>().atlas);
		RunUntil(() => Logged("ActionRecord CheckComplete"));
		Assert.Contains("Checking version...", screens);
	}

	[Fact]
	public void WithoutUpdateAssetsGameRootEnablesTheClientScript()
	{
		// StartMain is added before GameRoot wakes. With UseUpdateAsset false, GameRoot leaves
		// LoadingScript off, shows no UI and starts StartMain later.
		Boot(l => { l.GetComponent<Config>().UseUpdateAsset = false; l.gameObject.AddComponent<StartMain>(); });
		var main = scene.GetComponent<StartMain>();
		Assert.False(main.enabled);
		RunUntil(() => Logged("StartMain started"));
		Assert.False(loading.enabled);
		Assert.Null(GameObject.Find("UIRoot"));
	}

	[Fact]
	public void StartDownloadsTheForceUpdatePackAndStartsTheMainScriptFromIt()
	{
		// The test assembly itself is the script bundle; it is packed under m_mainScriptPath plus
		// m_extension.
		byte[] bundle = File.ReadAllBytes(typeof(StartMain).Assembly.Location);
		byte[] pack = PackBuilder.Build(("assets/scripts/main.x", bundle));
		cdn.Write("assets/0/resources_forceupdate.pack", pack);
		Remote("1.0.0", packs: PackBuilder.Line("resources_forceupdate", "1.0.1", pack));
		// m_otherName and m_gameobjectName pair up: StartOther is added to a new object named
		// "other". delayCloseLoading keeps the loading screen up for half a second.
		Boot(l => { l.m_otherName = new[] { "StartOther" }; l.m_gameobjectName = new[] { "other" }; l.delayCloseLoading = 0.5f; });
		RunUntil(() => Logged("StartMain started"));

		Assert.Equal(new[] { "OpenApp", "CheckUpdate", "CheckComplete", "PreLoad" }, Records());
		Assert.Equal("1.0.0", GameConfig.version);
		Assert.Contains(screens, s => s.StartsWith("Downloading ("));
		Assert.Equal(bundle, File.ReadAllBytes(Persistent("assets/scripts/main.x")));
		string local = File.ReadAllText(Persistent("version.ini"));
		Assert.Contains("<Version>1.0.1</Version><GameVersion>1.0.0</GameVersion>", local);
		Assert.Contains(PackBuilder.Line("resources_forceupdate", "1.0.1", pack), local);
		Assert.NotNull(scene.GetComponent("StartMain"));
		Assert.NotNull(GameObject.Find("other").GetComponent("StartOther"));

		GameObject panel = UILoading.Instance._panel;
		Assert.True(panel.activeSelf);
		float start = Time.time;
		RunUntil(() => !panel.activeSelf);
		// The panel must stay up for at least 0.4 s of game time after the main script has
		// started.
		Assert.True(Time.time - start >= 0.4f);
	}

	[Fact]
	public void MissingScriptBundleFailsAfterItsRetriesAndAddsNoMainScript()
	{
		Remote("1.0.0");
		// With two allowed failures, loading the missing bundle is retried, then given up. Loading
		// still reaches PreLoad, but no main script is added.
		Boot(l => l.m_failCount = 2);
		RunUntil(() => Logged("LoadScript false = assets/scripts/main"));
		RunUntil(() => Logged("ActionRecord PreLoad"));
		Assert.Null(scene.GetComponent("StartMain"));
		Assert.True(Logged("CreateMain can not find mainscript path : assets/scripts/main"));
	}

	[Fact]
	public void NoNetworkAsksToQuitOrRetryAndRetryGoesOnOnceTheNetworkIsBack()
	{
		Remote("1.0.0");
		// The network is off before Boot. The first Retry, with the network still off, only opens
		// the dialog again.
		Application.internetReachability = NetworkReachability.NotReachable;
		Boot();
		RunUntil(() => Dialog.IsOpen);
		Assert.Equal(new[] { "Network problem, please check your connection.", "Quit", "Retry" }, DialogTexts());
		Click(Dialog.rightButton);
		Assert.False(Dialog.IsOpen);
		RunUntil(() => Dialog.IsOpen);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Click(Dialog.rightButton);
		RunUntil(() => Logged("ActionRecord CheckComplete"));
	}

	[Fact]
	public void MissingRemoteVersionGoesToTheNetworkCheckWhoseQuitQuits()
	{
		Boot();
		// Waits until the remote version has been requested, then cuts the network so that the
		// failed request leads to the network dialog.
		RunUntil(() => Logged("Download remote Decode url = " + cdn.Url + "/assets/0/version.ini"));
		Application.internetReachability = NetworkReachability.NotReachable;
		RunUntil(() => Dialog.IsOpen);
		Assert.True(Logged("Download remote Decode Fail"));
		Assert.Equal("Network problem, please check your connection.", Dialog.tipsLabel.text);
		// The left button is Quit: it raises Application.quitting, and the check never completes.
		Click(Dialog.leftButton);
		Assert.True(quit);
		Assert.False(Logged("ActionRecord CheckComplete"));
	}

	[Fact]
	public void NewerRemoteGameWithAnAppTooOldOffersTheCdnUpdateUrl()
	{
		// Remote game 2.0.0 with OldVersion 1.5.0 and a Url tag. Update opens that Url, which is
		// logged as OpenURL.
		Remote("2.0.0", "1.5.0", "<Url>" + cdn.Url + "/app</Url>");
		Boot();
		RunUntil(() => Dialog.IsOpen);
		Assert.Equal(new[] { "This version is too old, please update the app.", "Enter game", "Update" }, DialogTexts());
		Assert.True(loading.ApkTooOld);
		Click(Dialog.rightButton);
		Assert.True(Logged("OpenURL " + cdn.Url + "/app"));
		Assert.False(Logged("ActionRecord CheckComplete"));
	}

	[Fact]
	public void LowerRemoteGameWithoutHighEnterWaitsForTheCdnAndQuits()
	{
		// The persistent version.ini claims game 2.0.0, above the CDN's 1.0.0. The dialog then has
		// only a Quit button.
		Write(Persistent("version.ini"), "<Version>1.0.0</Version><GameVersion>2.0.0</GameVersion><CopyDone>2</CopyDone>\n");
		Remote("1.0.0");
		Boot();
		RunUntil(() => Dialog.IsOpen);
		Assert.Equal(new[] { "The server is being updated, please try again later.", null, "Quit" }, DialogTexts());
		Click(Dialog.rightButton);
		Assert.True(quit);
	}

	[Fact]
	public void LoadingScriptDialogsAndProgressTextShowTheirTexts()
	{
		Remote("1.0.0");
		// A long delayCloseLoading keeps the loading screen open, so the dialogs and the tips can
		// be read.
		Boot(l => l.delayCloseLoading = 100);
		RunUntil(() => Logged("ActionRecord PreLoad"));
		object got = null;
		// The right button hands its callback the third argument, "right"; the size string fills
		// in the question.
		loading.ShowMessageBoxUpdateThirdPacket(p => got = "later", p => got = p, "right", "1.50MB", false, 1);
		RunUntil(() => Dialog.IsOpen);
		Assert.Equal(new[] { "Download the update (1.50MB)?", "Later", "Update" }, DialogTexts());
		Click(Dialog.rightButton);
		Assert.Equal("right", got);
		// The dialog panel is loaded by now, so this box shows its texts without running frames.
		loading.ShowMD5AssetsBox(p => got = "quit", p => got = "ok", "2KB", 0);
		Assert.Equal(new[] { "New resources are available.", "Quit", "OK" }, DialogTexts());
		Click(Dialog.leftButton);
		Assert.Equal("quit", got);
		// A null left callback hides the left button.
		loading.ShowNetUnconnectBox(null, p => got = "retry");
		Assert.Equal(new[] { "Network problem, please check your connection.", null, "Retry" }, DialogTexts());
		loading.ShowLogicUIText("3KB", 1);
		Assert.Equal("Downloading (3KB) 0.00 KB/s", Tips.text);
	}

	[Fact]
	public void LoadingScreenKeepsEarlyValuesAndStaysHiddenWhenClosedWhileLoading()
	{
		// UILoading needs a Config; this test does not Boot.
		new GameObject("config").AddComponent<Config>();
		UILoading ui = UILoading.Instance;
		ui.SetTips("early");
		ui.UpdateProgress(0.5f);
		int shown = 0;
		ui.Open(() => shown++);
		// Close before the next Update means the panel never shows and the Open callback never
		// runs. The second Open shows the panel at once and keeps the tips and progress set
		// earlier.
		ui.Close();
		ui.Update();
		Assert.False(ui._panel.activeSelf);
		Assert.Equal(0, shown);
		ui.Open(() => shown++);
		Assert.True(ui._panel.activeSelf);
		Assert.Equal(1, shown);
		Assert.Equal("early", Tips.text);
		Assert.Equal(0.5f, ui._panel.GetComponentInChildren<UISlider>().value);
		ui.HideOther(true);
		Assert.False(Tips.gameObject.activeSelf);
	}

	[Theory, InlineData(true), InlineData(false)]
	public void DialogWhosePanelFailedToLoadLoadsItOnTheNextOpen(bool useWWW)
	{
		// The dialog panel is removed from the StreamingAssets copy, so the first open fails for
		// at least five frames. It is then put back for the next open.
		string panel = Streaming("assets/uiresources/panel/panel_ui_loadassetmsb.x");
		string text = File.ReadAllText(panel);
		File.Delete(panel);
		Remote("1.0.0");
		Boot(l => { l.delayCloseLoading = 100; l.GetComponent<Config>().UseWWWLoadAsset = useWWW; });
		RunUntil(() => Logged("ActionRecord PreLoad"));
		loading.ShowNetUnconnectBox(null, p => { });
		for (int i = 0; i < 5; i++) Engine.RunFrame(0.05f);
		Assert.False(Dialog.IsOpen);
		File.WriteAllText(panel, text);
		loading.ShowNetUnconnectBox(null, p => { });
		RunUntil(() => Dialog.IsOpen);
	}

	[Fact]
	public void StreamingPathsCarryTheFileSchemeWhereWWWNeedsIt()
	{
		try
		{
			foreach (var platform in new[] { RuntimePlatform.WindowsPlayer, RuntimePlatform.IPhonePlayer })
			{
				Application.platform = platform;
				Assert.StartsWith("file://", GameRoot.StreamAssetPath());
				Assert.Equal(GameRoot.StreamAssetPath() + "/assets/a.x", LoadingScript.GetPath("assets/a", ".x", true));
			}
		}
		finally { Application.platform = RuntimePlatform.LinuxPlayer; }
	}

	[Fact]
	public void IntroMoviePlaysOnlyWhenSet()
	{
		// The movie is requested during Boot itself, before any frame runs.
		Boot(l => l.m_playerCG = true);
		Assert.Single(log, l => l.StartsWith("PlayFullScreenMovie ") && l.EndsWith(".mp4"));
		PlayCG.Instance.Play("intro.mp4", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.Fill);
		Assert.Equal("PlayFullScreenMovie intro.mp4", log.Last());
		Engine.Reset();
		log.Clear();
		Boot();
		Assert.DoesNotContain(log, l => l.StartsWith("PlayFullScreenMovie"));
	}

	[Fact]
	public void ConfigKeepsItsFirstInstanceAndTheLanguageComesFromPlayerPrefs()
	{
		PlayerPrefs.SetInt("LanguageIndex", 1);
		Boot();
		Config first = Config.Instance;
		// The second Config is destroyed (it compares equal to null) while its GameObject stays.
		Config second = new GameObject("second").AddComponent<Config>();
		Assert.Same(first, Config.Instance);
		Assert.True(second == null);
		Assert.NotNull(GameObject.Find("second"));
		Assert.Equal(1, first.LanguageType);
		Assert.Equal("Checking version...", loading.GetText(1));
		Assert.Equal("17", loading.GetText(17));
		Assert.Equal("49", loading.GetText(80));

		Engine.Reset();
		PlayerPrefs.DeleteAll();
		// A LanguageType set before activation is saved to PlayerPrefs.
		Boot(l => l.GetComponent<Config>().LanguageType = 2);
		Assert.Equal(2, PlayerPrefs.GetInt("LanguageIndex"));
	}
}
