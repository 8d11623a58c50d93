/*
 * Runs a start-up sequence that settles which version data is local, applies forced asset updates,
 * and then loads game code from asset bundles. First it reads a cached or bundled version.ini,
 * downloads the remote one and reconciles the two. Then an asset manager fetches any forced packs.
 * Last, each script bundle is turned into an Assembly and its configured types are added as
 * components. A single state field read by Update each frame drives the flow: coroutines do the
 * version work, and results from the asset manager return through a callback queue as state
 * changes. Awake must build the paths and text table before Start begins the sequence.
 */
using UnityEngine;
using System.Reflection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;

public class LoadingScript :MonoBehaviour 
{
	/// <summary>
	/// Assigned in Awake, so Instance is null until the first Awake has run.
	/// </summary>
	private static LoadingScript m_instance;
	
	public static LoadingScript Instance
	{
		get { return m_instance; }
	}

	/// <summary>
	/// Type name looked up in the main script assembly and added to this GameObject by CreateMain.
	/// </summary>
	public string m_mainName;
	/// <summary>
	/// Paired by index with m_gameobjectName in CreateAllOther; if either array is null or their
	/// lengths differ, no extra components are created at all.
	/// </summary>
	public string[] m_otherName;
	public string[] m_gameobjectName;
	
	/// <summary>
	/// Key into m_scripts, so it must equal one entry of m_scriptsPath for the downloaded assembly
	/// to be used; otherwise CreateMain searches assemblies already loaded in the AppDomain.
	/// </summary>
	public string m_mainScriptPath;
	public bool isAppsotreUrl = true;
    public bool m_playerCG = false;
	/// <summary>
	/// Extra attempts CheckLoad allows for a failed script bundle download; with 3, a bundle gets
	/// up to four requests in total before it counts as failed.
	/// </summary>
	public int m_failCount = 3;
    public int m_encryptIndex = 8;
	/// <summary>
	/// Appended by GetPath to each m_scriptsPath entry to form the bundle file name.
	/// </summary>
	public string m_extension;
	/// <summary>
	/// Read in Start, which takes its length as m_scriptCount, so it must be assigned before Start
	/// runs.
	/// </summary>
	public string[] m_scriptsPath;

	public string SVersion = "1.0.0";

	/// <summary>
	/// Outcome of one CheckLoad poll; only Success and Fail take an entry out of the load list,
	/// while Loading and Reload keep it there.
	/// </summary>
	private enum eLoadCompletedType
	{
		Loading,
		Fail,
		Reload,
		Success,
	}
 
	/// <summary>
	/// Loaded assemblies keyed by script path, filled by ForUpdate and read by CreateMain and
	/// CreateOther; paths must be unique or Dictionary.Add throws.
	/// </summary>
	private Dictionary<string,Assembly> m_scripts;
 
	private List<ScriptInfo> m_scriptsLoadList;
 
	private int m_scriptCount;
	/// <summary>
	/// Filled by AddUpdateAssetsCallback and drained one entry per frame while the state is
	/// ReceiveMessage, so asset-manager results always take effect from inside Update.
	/// </summary>
	private Queue<DownloadCallbackContainer> m_downLoadCompletedCallbackQueue = new Queue<DownloadCallbackContainer>();
 
	/// <summary>
	/// One pending script bundle request, with its retry count and, after CheckLoad succeeds, the
	/// assembly read from it.
	/// </summary>
	private class ScriptInfo
	{
		public string path;
		public int failCount;
		public WWW www;
		public Assembly script;
		public ScriptInfo(WWW w,string p)
		{
			www = w;
			path = p;
			failCount = 0;
		}
 
		/// <summary>
		/// Called by ForUpdate when the entry leaves the load list; the assembly reference it drops
		/// is already stored in m_scripts.
		/// </summary>
		public void Release()
		{
			path = string.Empty;
			failCount = 0;
			if (www != null)
			{
				// 注：下面这行code是当各AssetBundle中有相同资源时，要它Unload前面被Load的AssetBundle
				//     如果确保不会有相同资源，那么下面这行code可以去掉，试用就知道，去掉后，内存会有变化
				if (www.assetBundle != null)
					www.assetBundle.Unload(false);
				www.Dispose();
			}

			script = null;
		}
	}

	/// <summary>
	/// Steps of the Update state machine; None makes Update do nothing but run the hint timer,
	/// which is the state while LoadVersion runs or while a dialog waits for input.
	/// </summary>
	private enum eLoadingUpdateState
	{
		None,
		InitStartLoading,
		Update,
		Completed,
		ReloadAssetFromAssetManager,
		ReceiveMessage,
		Dissimilarity,
		StartLoadVersion,
		CheckNetwork,
		ShowProgress,
		EnterGame
	}

	/// <summary>
	/// Guards StartLoadVersion so that a second LoadVersion coroutine is never started while one is
	/// still running.
	/// </summary>
	private bool m_inCoroutineFunction = false;
	/// <summary>
	/// Continuation invoked once the CheckNetwork state finds the network reachable; it is
	/// ContinueLoadDecode or ContinueLoadFromAssetManager, depending on which step failed.
	/// </summary>
	private UpdateAssetsCallback CheckNetworkCallback = null;



	/// <summary>
	/// Packs whose names contain this are the ones CopyPackVersionTo removes from the target when
	/// the source container lacks them.
	/// </summary>
	string ADD_PACK_NAME = "resources_forceupdate";
	string SCRIPT_SOURCE = "resources_script";


	/// <summary>
	/// Starts equal to m_checkWaitTime, so the first EndWait returns true at once; SetWait(true)
	/// resets it to 0, which spaces the next network check m_checkWaitTime seconds later.
	/// </summary>
	float m_waitTime = 3f;
	float m_checkWaitTime = 3f;


	public TextVersionContainerEx VersionRemote
	{
		get { return m_versionRemote; }
	}

	public TextVersionContainerEx VersionLocal
	{
		get { return m_versionLocal; }
	}


	public AssetPackManagerEx AssetManager
	{
		get { return m_assetManager; }
	}

	public UILoading UiManager
	{
		get { return m_uiManager; }
	}

	public UIPopDialog UiMessageBox
	{
		get { return m_uiMessageBox; }
	}

	/// <summary>
	/// Taken from the remote version file, then forced false when the app package is too old or
	/// when the local version is above the remote high version.
	/// </summary>
	public bool CanLoadAsset
	{
		get { return m_canLoadAsset; }
	}


	/// <summary>
	/// Set by LoadVersion when neither the cached nor the bundled version passes the remote
	/// old-version check.
	/// </summary>
	public bool ApkTooOld
	{
		get { return m_apkTooOld; }
	}

	public bool IsRun
	{
		get { return m_isRun; }
	}

	private TextVersionContainerEx m_versionRemote;

	private TextVersionContainerEx m_versionLocal;

	private AssetPackManagerEx m_assetManager;

	private UILoading m_uiManager;

	private UIPopDialog m_uiMessageBox;

	private bool m_canLoadAsset;
	private bool m_apkTooOld;

	public string Coop_ID;
	public string Url;
	private string Url_INI_Path;
	public int m_copyCountOneTime;

	private string m_innerPath;
	private string m_externalPath;
	private string m_innerVersionDecodePath;
	private string m_externalVersionDecodePath;
	/// <summary>
	/// Download target for the remote version.ini, kept apart from version.ini so a failed download
	/// leaves the cached file as it was.
	/// </summary>
	private string m_remoteVersionPath;
	/// <summary>
	/// Total forced-update size and its unit, computed once in LoadForceUpdateAsset and reused by
	/// every progress refresh.
	/// </summary>
	private float m_fTotalSize;
	private string m_unit;
	private eLoadingUpdateState m_state;
	/// <summary>
	/// -1 when no version file could be found, 0 at start, 1 while the remote version.ini downloads
	/// and 2 afterwards; Update shows the hint dialog only at 1.
	/// </summary>
	private int m_loadVersionStep;
	private float m_hintTime;
	/// <summary>
	/// Closed in OnApplicationQuit; the copy loops in LoadVersion check IsClose before each step
	/// and stop once it is set.
	/// </summary>
	private FlagState m_flagState;

	/// <summary>
	/// Minimum length of the text table: LoadLoadingLanguage pads it to this count and GetText
	/// clamps indices to it.
	/// </summary>
	private int m_maxTextCount = 50;
	private StateScriptable m_text;


	/// <summary>
	/// Filled from the remote version file just before the too-old dialog is shown; onOpenUrl opens
	/// it.
	/// </summary>
	public string m_updateUrl;
	void Awake()
	{
		m_instance = this;
		try
		{
            // The intro video plays only in players, never in the Windows or macOS editor.
            if (m_playerCG && Application.platform != RuntimePlatform.OSXEditor &&
                 Application.platform != RuntimePlatform.WindowsEditor)
            {
			  PlayCG.Instance.Play("ACBF_Logo_Valdemex_Logo_Short_FINAL_Split~2.mp4",Color.black,FullScreenMovieControlMode.Hidden,FullScreenMovieScalingMode.Fill);
            }
			// Runs first because GetText, which Start and every dialog call, reads the table built
			// here.
			LoadLoadingLanguage();

			m_apkTooOld = false;
			// The logging object is marked DontDestroyOnLoad so it outlives scene loads.
			GameObject log = new GameObject("LogForThread");
			DontDestroyOnLoad(log);
			log.AddComponent<LogForThread>();
			m_flagState = new FlagState();
			m_externalPath = Application.persistentDataPath;
			m_innerPath = Application.streamingAssetsPath;
			
			// Only the inner path gets a scheme: on iOS and macOS it is also URI-escaped, while
			// Android and the console cases keep the raw streaming assets path.
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					break;
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.WindowsPlayer:
					m_innerPath = "file://" + m_innerPath;
					break;
				case RuntimePlatform.IPhonePlayer:
					m_innerPath = "file://" + m_innerPath;
					m_innerPath = Uri.EscapeUriString(m_innerPath);
					break;
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					m_innerPath = "file://" + m_innerPath;
					m_innerPath = Uri.EscapeUriString(m_innerPath);
					break;
				case RuntimePlatform.PS3:
					break;
				case RuntimePlatform.XBOX360:
					break;
			}

			// The three paths below are the bundled version file, the cached copy in persistent
			// data, and the temporary download target; LoadVersion works only through them.
			m_innerVersionDecodePath = m_innerPath + "/" + "version.ini";

			m_externalVersionDecodePath = m_externalPath + "/" + "version.ini";

			m_remoteVersionPath = m_externalPath + "/"+ "version.tmp.ini";

			Debug.Log(Url);
			// Joins Url and the platform folder without doubling the slash: a Url ending in '/'
			// gets "assets/" appended directly, and one without gets "/assets/".
			if(Url[Url.Length - 1].Equals('/'))
			{
				Url_INI_Path = Url + "assets/" + Config.Instance.PlatformType.ToString() + "/version.ini";
			}
			else
			{
				Url_INI_Path = Url + "/assets/" + Config.Instance.PlatformType.ToString() + "/version.ini";
			}
			
			m_loadVersionStep = 0;
		}
		catch(Exception e)
		{
			Debug.Log(e.StackTrace);
		}
	}
    private bool m_isRun = true;
    /// <summary>
    /// A saved LanguageIndex overrides Config; on first run Config's language is saved only when it
    /// is non-zero, so 0 stays the unsaved default.
    /// </summary>
    public void LoadLoadingLanguage()
    {
		if(!PlayerPrefs.HasKey("LanguageIndex"))
        {
			if(Config.Instance.LanguageType != 0)
				PlayerPrefs.SetInt("LanguageIndex",Config.Instance.LanguageType);
        }
        else
			Config.Instance.LanguageType = PlayerPrefs.GetInt("LanguageIndex");

		// Looks for "language" plus the index, falls back to language0, and builds a placeholder
		// table only when both are missing.
		m_text = Resources.Load<StateScriptable>("language" + Config.Instance.LanguageType.ToString());
		if (m_text == null)
			m_text = Resources.Load<StateScriptable>("language" + 0);
		
		if(m_text == null)
		{
			m_text = ScriptableObject.CreateInstance<StateScriptable>();
			m_text.TextsList = new List<string>();
			for(int i = 0;i < m_maxTextCount;i ++)
			{
				m_text.TextsList.Add(i.ToString());
			}
		}
		else
		{
			if(m_text.TextsList == null)
				m_text.TextsList = new List<string>();
			// Pads the loaded table with index strings up to m_maxTextCount; a table of 30 strings
			// gets "30" through "49" appended, so GetText never reads past its end.
			for(int i = m_text.TextsList.Count;i < m_maxTextCount;i ++)
			{
				m_text.TextsList.Add(i.ToString());
			}
		}
    }

	public GameObject SplashTexGO;
    void Start()
	{
		if(SplashTexGO != null)
			SplashTexGO.SetActive(false);
		
		// Keeps the screen awake while downloads and copies run.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		m_scriptCount = m_scriptsPath.Length;
		
		m_scripts = new Dictionary<string,Assembly>(m_scriptCount);
		m_scriptsLoadList = new List<ScriptInfo>(m_scriptCount);
		m_uiManager = UILoading.Instance;
		m_uiMessageBox = UIPopDialog.Instance;

		m_uiManager.Open();
		
		
		// Opens the loading UI at zero progress before any network work starts.
		ShowUIProgress(0);
		ActionRecordMgr.Record((int)eRecordEnum.CheckUpdate);
		// With update assets on, version checking starts now if the network is reachable, or waits
		// in CheckNetwork with ContinueLoadDecode as the continuation; with it off, script loading
		// starts at once and LoadVersion never runs.
		if(Config.Instance.UseUpdateAsset)
		{
			ServicePointManager.DefaultConnectionLimit = 50;
			if (NetWorkIsEnable())
			{
				DebugMessageTest("Start Network is enable");
				ContinueLoadDecode(null);
			}
			else
			{
				DebugMessageTest("Start Network is disable");
				CheckNetworkCallback = ContinueLoadDecode;
				SetState(eLoadingUpdateState.CheckNetwork);
			}
		}
		else
		{
			SetState(eLoadingUpdateState.InitStartLoading);  
		}
	}

	private  void Update() 
	{
		// The loading UI and the dialog are updated from here each frame.
		if (m_uiManager != null)
			m_uiManager.Update();

		if (m_uiMessageBox != null)
			m_uiMessageBox.Update();

		if (m_state == eLoadingUpdateState.None)
		{	
			// While the remote version.ini downloads (step 1) and no dialog is open, a hint
			// appears every 10 seconds; any other situation resets the timer.
			if (m_loadVersionStep == 1 && !m_uiMessageBox.IsOpen )
			{

				m_hintTime += Time.deltaTime;
				if (m_hintTime > 10f)
				{
					m_hintTime = 0f;
					ShowMessageBoxHint();
				}
			}
			else
			{
				m_hintTime = 0f;
			}
			return;
	
		}

		// Every state except None clears the timer, so the hint only counts frames spent waiting
		// in None.
		m_hintTime = 0f;
		
		switch(m_state)
		{
			case eLoadingUpdateState.InitStartLoading:
			{
				DebugMessageTest("InitStartLoading");
				ShowUIText(GetText(0));
				// Queues every script bundle request before the next frame starts polling them in
				// the Update state.
				StartLoading();
			}
			SetState(eLoadingUpdateState.Update);
			break;
			case eLoadingUpdateState.Update:
			{
				DebugMessageTest("Update");
				// ForUpdate returns true only when no entry remains in the load list, so this
				// state repeats until every bundle has loaded or failed.
				if (ForUpdate())
				{
					SetState(eLoadingUpdateState.Completed);
				}
				break ;
			}
			case eLoadingUpdateState.Completed:
				{
					DebugMessageTest("Completed");
					Completed();
					// Setting None after Completed leaves the machine idle for good.
					SetState(eLoadingUpdateState.None);
				}
				break;
			case eLoadingUpdateState.ReloadAssetFromAssetManager:
			{
				DebugMessageTest("ReloadAssetFromAssetManager");
				LoadForceUpdateAsset();
				// ShowProgress refreshes progress each frame until LoadForceUpdateCompleted queues
				// a callback, which moves the state to ReceiveMessage.
				SetState(eLoadingUpdateState.ShowProgress);
			}
				break;

			case eLoadingUpdateState.ReceiveMessage:
				{
					DebugMessageTest("ReceiveMessage m_downLoadCompletedCallbackQueue.Count = " + m_downLoadCompletedCallbackQueue.Count);
					// Takes one callback per frame; the state stays ReceiveMessage until a
					// callback changes it, and the queued callbacks are usually SetState with a
					// boxed target state.
					if(m_downLoadCompletedCallbackQueue.Count > 0)
					{
						DownloadCallbackContainer cb = m_downLoadCompletedCallbackQueue.Dequeue();
						DebugMessageTest("ReceiveMessage Execute Method name = " + (cb.Callback ==null?"NULL":cb.Callback.Method.Name));
						if(cb != null && cb.Callback != null)
						{
							cb.Callback(cb.Parm);
							cb.Callback = null;
							cb.Parm = null;
						}
						cb = null;

					}
				break;
				}
			case eLoadingUpdateState.StartLoadVersion:
				{
					DebugMessageTest("StartLoadVersion m_inCoroutineFunction = " + m_inCoroutineFunction);
					// None is set before the coroutine starts, so from here only LoadVersion and
					// its dialogs choose the next state.
					SetState(eLoadingUpdateState.None);
					if(!m_inCoroutineFunction)
					{
						ShowUIText(GetText(1));
						// Started by name because Unity's StopCoroutine with a string, used in
						// OnApplicationQuit, only stops coroutines started by name.
						StartCoroutine("LoadVersion");
					}
				}
				break;
			case eLoadingUpdateState.CheckNetwork:
				{
					// EndWait spaces the reachability checks m_checkWaitTime seconds apart after a
					// failure.
					if(EndWait())
					{
						if (NetWorkIsEnable())
						{
							DebugMessageTest("CheckNetwork is enable, Method name = " + (CheckNetworkCallback == null?"NULL": CheckNetworkCallback.Method.Name));
							if(CheckNetworkCallback != null)
							{
								// The continuation sets the next state, and it is cleared so that
								// it runs only once.
								CheckNetworkCallback(null);
								CheckNetworkCallback = null;
							}
						}
					else
						{
							// On failure the state goes to None, and the dialog's cancel quits
							// while its OK puts the state back to CheckNetwork to check again
							// after the wait.
							SetWait(true);
							DebugMessageTest("CheckNetwork is disable, Function name = " + (CheckNetworkCallback == null ? "NULL" : CheckNetworkCallback.Method.Name));
							SetState(eLoadingUpdateState.None);
							// 使用这个 是游戏的设定选项
							ShowMessageBox(QuitApplication, null, SetState,eLoadingUpdateState.CheckNetwork);
						}
					}
				}
				break;
			case eLoadingUpdateState.ShowProgress:
				// Polled each frame so that the done and total sizes shown are current.
				m_assetManager.WindUpAnAccount();
				ShowForceUpdateUIProgress(m_assetManager.CompressProgress, m_assetManager.ProgressForceUpdateDoneSize, m_assetManager.ProgressForceUpdateTotalSize);
				break;
			case eLoadingUpdateState.EnterGame:
				{
					// None is set before EnterGame because EnterGame may leave the flow waiting on
					// a dialog.
					SetState(eLoadingUpdateState.None);
					EnterGame(null);
				}
				break;
		}
	}

	//--------------------- Loading version Ini Files ---------------------
	private IEnumerator LoadVersion()
	{
		// The cached version.ini wins; if it is missing, the ltemp or ltemptooold backup written
		// during an earlier upgrade is restored, and only if both are missing is the bundled file
		// read.
		m_loadVersionStep = 0;
		m_inCoroutineFunction = true;
		Stream stream = null;
		// 没有这个文件
		if (!File.Exists(m_externalVersionDecodePath))
		{
			if (File.Exists(m_externalVersionDecodePath + "ltemp"))
			{
				File.Copy(m_externalVersionDecodePath+"ltemp", m_externalVersionDecodePath);
			}
			else if (File.Exists(m_externalVersionDecodePath + "ltemptooold"))
			{
				File.Copy(m_externalVersionDecodePath + "ltemptooold", m_externalVersionDecodePath);
			}
			else
			{
				DebugMessageTest("Load Local Decode Path = " + m_innerVersionDecodePath);
				WWW www = new WWW(m_innerVersionDecodePath);
				yield return www;
				DebugMessageTest("Load Local Decode to excit path = " + m_externalVersionDecodePath);
				
				stream = WWWToStream(www);
				www = null;
			}
		}

		// Without any version data the flow stops in None at step -1; the hint timer needs step 1,
		// so no hint dialog appears in this case.
		if (!File.Exists(m_externalVersionDecodePath) && stream == null)
		{
			// 没有缓存版本的情况
			m_loadVersionStep = -1;
			DebugMessageTest("Can not find Local Decode Path = " + m_externalVersionDecodePath);
			SetState(eLoadingUpdateState.None);
			LogForThread.Log("LoadingScript LoadVersion can not find Decode path = " + m_externalVersionDecodePath);
		}
		else
		{
			m_loadVersionStep = 1;
			if(stream != null)
			{
				
				// A version read from the bundled stream is not on disk yet; later branches save
				// it to version.ini.
				m_versionLocal = new TextVersionContainerEx(stream);
				stream.Dispose();
				stream.Close();
			}
			else
				m_versionLocal = new TextVersionContainerEx(m_externalVersionDecodePath);

			bool result = false;
			DebugMessageTest("Download remote Decode url = " + Url_INI_Path);
			// Downloads to version.tmp.ini and waits frame by frame until the downloader reports
			// Completed.
			using (HttpDownloadForUnityEx loadversion = new HttpDownloadForUnityEx(Url_INI_Path, m_remoteVersionPath,-1, false, false,null))  
			{
				loadversion.Log = false;
				yield return loadversion.Download(true);
				while(!loadversion.Completed)
				{
					yield return null;
				}
				loadversion.Dispose();
				result = loadversion.Result;
			}
			// Any hint dialog opened during the download is closed now that a result exists.
			m_loadVersionStep = 2;
			if(m_uiMessageBox.IsOpen)
				m_uiMessageBox.Close();
			// A failed download goes through CheckNetwork, whose continuation ContinueLoadDecode
			// starts this coroutine again from the top.
			if (!result)
			{
				DebugMessageTest("Download remote Decode Fail");
				CheckNetworkCallback = ContinueLoadDecode;
				SetState(eLoadingUpdateState.CheckNetwork);
			}
			else
			{
				m_versionRemote = new TextVersionContainerEx(m_remoteVersionPath);
				m_canLoadAsset = m_versionRemote.GetOpenAsset();

				StringVersionEx localGameVersion = m_versionLocal.GetGameVersion();
				StringVersionEx remoteGameVersion = m_versionRemote.GetGameVersion();
				StringVersionEx remoteOldVersion = m_versionRemote.GetOldGameVersion();

				// The asset manager is created on the first successful pass and only given the new
				// version containers on later passes.
				if (m_assetManager == null)
					m_assetManager = new AssetPackManagerEx(Config.Instance.PlatformType,m_versionRemote, m_versionLocal,Url);
				else
					m_assetManager.ResetDecode(m_versionRemote, m_versionLocal);

				bool canEnterGame = true;
				bool useAssets = true;
				DebugMessageTest("Compare GameVersion");
				int compareValueRemote = remoteGameVersion.Compare(localGameVersion);
				// A positive result means the remote game version is above the cached one, which
				// starts the upgrade branch; otherwise canEnterGame stays true and the code after
				// it runs.
				if (compareValueRemote > 0)
				{
					// 远程版本比本地版本高的情况
					TextVersionContainerEx tempVersionDecode = m_versionLocal;
					// Holds the cached container even after m_versionLocal is replaced, so the
					// too-old branch can still compare against it and save it.
					TextVersionContainerEx tempTooOldVersionDecode = m_versionLocal;
					canEnterGame = false;
					// The cached version counts as usable only when it satisfies the remote
					// old-version floor.
					useAssets = tempVersionDecode.CompareOldGameVersion(remoteOldVersion) >=0;
					if (!useAssets)
					{
						DebugMessageTest("Compare OldGameVersion 1 too old delete file");
						m_versionLocal.DeletedFile();
						m_versionLocal = null;
						tempVersionDecode = null;
						// An unusable cache has its file deleted and is kept as the ltemptooold
						// backup; a usable one is kept as ltemp, so a restart inside this branch
						// can restore it at the top of the method.
						tempTooOldVersionDecode.Save(m_externalVersionDecodePath + "ltemptooold");
					}
					else
					{
						DebugMessageTest("Compare OldGameVersion 1 cantain this gameversion. version.ini save to temp file");
						tempVersionDecode.Save(m_externalVersionDecodePath + "ltemp");
						m_versionLocal = null;
					}

					// Reads the version.ini bundled with the installed package, which may be newer
					// than the cache after a package update.
					WWW www = new WWW(m_innerVersionDecodePath);
					yield return www;
					stream = WWWToStream(www);
					www = null;


					if(stream != null)
					{
						m_versionLocal = new TextVersionContainerEx(stream);
						stream.Dispose();
						stream.Close();

						// When the cache failed the floor, the bundled version stands in as the
						// candidate and is tested against the same floor.
						if (!useAssets)
						{
							tempVersionDecode = m_versionLocal;
							useAssets = tempVersionDecode.CompareOldGameVersion(remoteOldVersion) >= 0;
							DebugMessageTest("Replace tempVersionDecode");
						}
					
						localGameVersion = m_versionLocal.GetGameVersion();
						DebugMessageTest("Compare GameVersion Second");
						// Compares bundled against the candidate; if they are the same container,
						// as after the replacement above, the result is 0.
						int compareValLocalTemp = localGameVersion.Compare(tempVersionDecode.GetGameVersion());
						// Bundled at or above the candidate, with the candidate passing the floor,
						// lets cached pack data be reused; the else branch handles a package below
						// the floor.
						if (compareValLocalTemp >= 0 && useAssets)
						{
							// 如果在临时版本中含有本版本，则按临时版本为主，解压资源
							// 重新判断本地与临时版本
							compareValueRemote = remoteGameVersion.Compare(localGameVersion);
							// 如果远程版本仍然比临时版本大，说明需要更新
							if ( compareValueRemote > 0)
							{
								// The remote is still ahead of the bundled version, so the game
								// cannot enter until the package is updated or the player chooses
								// to continue.
								canEnterGame = false;
								DebugMessageTest("Compare OldGameVersion 2 contain this game version. temp file save to version.ini");
								// A bundled version newer than the cache has its pack versions
								// merged into the cached container; when they are equal, only the
								// copy-done flag carries over.
								if (compareValLocalTemp > 0)
								{
									if (!m_versionLocal.GetCopyDone())
									{
										for (IEnumerator enumerator = CopySource(m_versionLocal); !m_flagState.IsClose && enumerator.MoveNext(); )
										{
											yield return enumerator.Current;
										}
									}

									if (m_versionLocal.GetCopyDone())
									{
										CopyPackVersionTo(m_versionLocal, tempVersionDecode);
										m_versionLocal = tempVersionDecode;
									}
									
								}
								else
								{
									if (!tempVersionDecode.GetCopyDone())
									{
										for (IEnumerator enumerator = CopySource(m_versionLocal); !m_flagState.IsClose && enumerator.MoveNext(); )
										{
											yield return enumerator.Current;
										}
									}

									if (m_versionLocal.GetCopyDone())
										tempVersionDecode.SetCopyDone(true);
									m_versionLocal = tempVersionDecode;
								}

								

								// The merged container becomes version.ini, and the ltemp backup
								// is no longer needed.
								m_versionLocal.Save(m_externalVersionDecodePath);
								tempVersionDecode = null;

								if (File.Exists(m_externalVersionDecodePath + "ltemp"))
								{
									File.Delete(m_externalVersionDecodePath + "ltemp");
								}
								// When the remote version file allows it, the too-old dialog is
								// shown, whose cancel sets EnterGame and whose OK opens
								// m_updateUrl; otherwise entry goes ahead.
								if (m_versionRemote.GetOpenApk())
								{
									m_updateUrl = m_versionRemote.GetUrl();
								    ShowMessageVersionTooOld(localGameVersion.version);
								}
								else
									canEnterGame = true;

							}
							else
							{
								// The bundled version is at least the remote one, so its pack data
								// is merged into the cache, saved, and the game may enter.
								DebugMessageTest("Compare OldGameVersion 3 contain this game version. temp file copy params form version.ini and delete version.ini and save to version.ini");
								if (!m_versionLocal.GetCopyDone())
								{
									for (IEnumerator enumerator = CopySource(m_versionLocal); !m_flagState.IsClose && enumerator.MoveNext(); )
									{
										yield return enumerator.Current;
									}
								}

								if(m_versionLocal.GetCopyDone())
								{
									CopyPackVersionTo(m_versionLocal, tempVersionDecode);
								}
									m_versionLocal = tempVersionDecode;
									m_versionLocal.Save(m_externalVersionDecodePath);
									tempVersionDecode = null;

									if (File.Exists(m_externalVersionDecodePath + "ltemp"))
									{
										File.Delete(m_externalVersionDecodePath + "ltemp");
									}
								
								DebugMessageTest("Apk is cover install, now con continue game");
								canEnterGame = true;
								
							}
						}
						else
						{
							// The package is below the remote floor: asset loading is turned off
							// and m_apkTooOld is set.
							DebugMessageTest("Compare OldGameVersion 2 too old");
							canEnterGame = false;
							m_canLoadAsset = false;
							m_apkTooOld = true;
							// Zero means the old cache and the bundled version match, so the
							// cache's copy-done flag decides whether to copy; otherwise the
							// bundled container's flag decides.
							int compare = tempTooOldVersionDecode.GetGameVersion().Compare(m_versionLocal.GetGameVersion());
							Debug.Log("=================== compare = " + compare);
							bool copy = false;
							if (compare == 0)
							{
								copy = !tempTooOldVersionDecode.GetCopyDone();
							}
							else
							{
								copy = !m_versionLocal.GetCopyDone();
							}
							if (copy)
							{
								// Copies again from a fresh bundled container, because
								// m_versionLocal may now be the cached one.
								www = new WWW(m_innerVersionDecodePath);
								yield return www;
								stream = WWWToStream(www);
								www = null;

								TextVersionContainerEx localDecode = new TextVersionContainerEx(stream);
								
								for (IEnumerator enumerator = CopySource(localDecode); !m_flagState.IsClose && enumerator.MoveNext(); )
								{
									yield return enumerator.Current;
								}

								// Only a completed copy changes version.ini here; an interrupted
								// copy leaves m_versionLocal as it was.
								if (localDecode.GetCopyDone())
								{
									if (compare == 0)
									{
										// 可能出现的问题是上次拷贝资源中止
										// 或者，拷贝时间已经过了，但是CopyDone还在false
										tempTooOldVersionDecode.SetCopyDone(true);
										tempTooOldVersionDecode.Save(m_externalVersionDecodePath);
										m_versionLocal = tempTooOldVersionDecode;
								}
									else
									{
										m_versionLocal = localDecode;
										m_versionLocal.SetCopyDone(true);
										m_versionLocal.Save(m_externalVersionDecodePath);
								}
								}
							}
							else
							{
								// With no copy needed, the old cache is restored as version.ini.
								tempTooOldVersionDecode.Save(m_externalVersionDecodePath);
								m_versionLocal = tempTooOldVersionDecode;
							}
							if (File.Exists(m_externalVersionDecodePath + "ltemptooold"))
							{
								File.Delete(m_externalVersionDecodePath + "ltemptooold");
							}
							// Without the package-update option the game enters anyway, with asset
							// loading disabled.
							if (m_versionRemote.GetOpenApk())
							{
								m_updateUrl = m_versionRemote.GetUrl();
							 ShowMessageVersionTooOld(localGameVersion.version);
							}else
								SetState(eLoadingUpdateState.EnterGame);
						}
						
					}
				}
			// Reached when no upgrade was needed or an upgrade branch allowed entry; it saves
			// version.ini and completes the copy if the copy flag is still false.
			if (canEnterGame)
			{
					m_versionLocal.Save(m_externalVersionDecodePath);
					
					if (!m_versionLocal.GetCopyDone())
					{
						WWW www = new WWW(m_innerVersionDecodePath);
						yield return www;
						stream = WWWToStream(www);
						www = null;

						TextVersionContainerEx localDecode = new TextVersionContainerEx(stream);
						for (IEnumerator enumerator = CopySource(localDecode); !m_flagState.IsClose && enumerator.MoveNext(); )
						{
							yield return enumerator.Current;
						}
						if (localDecode.GetCopyDone())
						{
							m_versionLocal = localDecode;
							m_versionLocal.SetCopyDone(true);
							m_versionLocal.Save(m_externalVersionDecodePath);
						}
					}
					// EnterGame then runs on the next Update frame.
					SetState(eLoadingUpdateState.EnterGame);
				}
			}
		}
		// Cleared only on normal completion, which lets a later StartLoadVersion run the coroutine
		// again.
		m_inCoroutineFunction = false;
	}

	/// <summary>
	/// Gives frames back to LoadVersion's loops and ends by setting the container's copy-done flag
	/// and saving it; LoadVersion reads that flag afterward to choose which container becomes the
	/// local version.
	/// </summary>
	private IEnumerator CopySource(TextVersionContainerEx versionDecode)
	{
		bool copyFun = false;
		if (copyFun)
		{
			ShowUIText(GetText(3));
			bool copyResult = true;
			List<string> fileList = new List<string>();
			
			foreach (KeyValuePair<string, PackVersionEx> versionPair in versionDecode.Versions)
			{
				string innerPackPath = m_innerPath + "/" + versionPair.Key + ".ini";
				string externalPackPath = m_externalPath + "/" + versionPair.Key + ".ini";
				
				
				DebugMessageTest("First Install : Load Local FirstDecode Path = " + innerPackPath);
				WWW www = new WWW(innerPackPath);
				yield return www;
				DebugMessageTest("First Install : Load Local FirstDecode to excit path = " + externalPackPath);

				Stream stream = WWWToStream(www);
				www = null;
				if(stream != null)
				{
					TextConfigContainerEx decode = new TextConfigContainerEx(stream);
					int count = decode.FileList.Count;
					if (count > 0)
					{
						string[] keys = new string[count];
						decode.FileList.Keys.CopyTo(keys, 0);
						fileList.AddRange(keys);
					}
					if(versionPair.Key.Equals(SCRIPT_SOURCE) || versionPair.Key.Contains(ADD_PACK_NAME) )
					{
						DebugMessageTest("Save ----------------------------------Pack Name = " + versionPair.Key);
						decode.Save(externalPackPath);
					}
					decode = null;
				}
				else
				{
					DebugMessageTest("!!!!!!!!!! First Install : Load Local FirstDecode to excit path Fail= " + externalPackPath);
				}
				
			}
			
			int listCount = fileList.Count;
			
			List<CopyData> loadingList = new List<CopyData>();
			List<string> loadRecord = new List<string>();
			
			int index = 0;
			while (fileList.Count>0 || loadingList.Count>0)
			{
				while (fileList.Count>0 && loadingList.Count < m_copyCountOneTime)
				{
					string file = fileList[0];
					
					if(!loadRecord.Contains(file))
					{
						string sourcePath = (m_innerPath + file).Replace('\\', '/');
						string destinationPath = (m_externalPath + file).Replace('\\', '/');
					
						loadingList.Add(new CopyData(sourcePath, destinationPath));
					}
					else
						++index;

					fileList.RemoveAt(0);
					loadRecord.Add(file);
				}
				for (int loadingCount = loadingList.Count, i = 0; i < loadingCount; ++i)
				{
					if (loadingList[i].www.isDone)
					{
						if(string.IsNullOrEmpty(loadingList[i].www.error))
						{
							++index;
							CopyData doneData = loadingList[i];
							loadingList.Remove(doneData);
							WWWToLocal(doneData.www, doneData.destinationPath);
							doneData = null;

							ShowCopyFileUIProgress(index, listCount);
							--i;
							-- loadingCount;
						}
						else
						{
							DebugMessageTest("Copy Error Message : " + loadingList[i].www.error);
							if (!loadingList[i].ReLoad())
							{
								DebugMessageTest("Copy Error File : " + loadingList[i].strUrl + "\r\nMessage : " + loadingList[i].www.error);
								loadingList.RemoveAt(i);
								--i;
								--loadingCount;
								copyResult = false;
							}
					
						}
					}
				}
				yield return null;
			}

			fileList.Clear();
			fileList = null;
			loadingList.Clear();
			loadingList = null;
			loadRecord.Clear();
			loadRecord = null;
			
			versionDecode.SetCopyDone(copyResult);
			versionDecode.Save();
		}
		else
		{
			versionDecode.SetCopyDone(true);
			versionDecode.Save();
		}
		yield return null;
	}

	private void EnterGame(object parm)
	{
		ActionRecordMgr.Record((int)eRecordEnum.CheckComplete);
        // Without a local container the method only logs, and the state stays None.
        if (m_versionLocal == null || m_remoteVersionPath == null)
        {
            if (m_versionLocal == null)
                DebugMessageTest("m_versionLocal = null");
            else
                DebugMessageTest("m_remoteVersionPath = null");

        }
		else
		{
			StringVersionEx localGameVersion = m_versionLocal.GetGameVersion();
			StringVersionEx remoteGameVersion = m_versionRemote.GetGameVersion();

			// The remote game version is published to GameConfig before any further checks.
			GameConfig.version = remoteGameVersion.version;

			DebugMessageTest("localGameVersion:"+localGameVersion.version);
			DebugMessageTest("remoteGameVersion:"+remoteGameVersion.version);
			
			int compareValue = remoteGameVersion.Compare(localGameVersion);
			
			DebugMessageTest("compareValue:"+compareValue);
			// A remote version below the local one waits for the remote to catch up unless the
			// remote file allows entry from a higher version; the wait dialog's only action quits.
			if (compareValue < 0)
			{
				// 远程的版本比本地的低，有两种情况，
				if( !m_versionRemote.GetHighEnter())
				{
					ShowMessageBoxWaitCDNSynchronize();
					return;
				}
			}
			
			// Asset loading stays on only when the local version is at or below the remote high
			// version; for a local version above it, m_canLoadAsset becomes false whatever it was.
			StringVersionEx remoteHighVersion = m_versionRemote.GetHighVersion();
			
			int compareHighValue = remoteHighVersion.Compare(localGameVersion);
			DebugMessageTest("m_assetManager.CheckAssets()");
			
			m_assetManager.ResetDecode(m_versionRemote, m_versionLocal);	
			m_canLoadAsset = (compareHighValue >= 0) ? m_canLoadAsset : false;
			m_assetManager.CanLoadAsset = m_canLoadAsset;	
			m_assetManager.CheckAssets();


			// Forced packs are downloaded before scripts load; with none, script loading starts
			// directly.
			if (m_assetManager.HasForceUpdate())
			{
				DebugMessageTest("m_assetManager.HasForceUpdate");
				SetState(eLoadingUpdateState.ReloadAssetFromAssetManager);
			}
			else
			{
				DebugMessageTest("Start load script");
				SetState(eLoadingUpdateState.InitStartLoading);
			}
		}
	}
	//--------------------- Down and write asset dictionary ---------------------

	private void CopyPackVersionTo(TextVersionContainerEx from, TextVersionContainerEx to)
	{
		// Copies the game version and each pack version from one container into the other and
		// marks the target as copied; pack removal runs only when the source has entries.
		to.SetGameVersion(from.GetGameVersion());
		to.SetCopyDone(true);
		Dictionary<string, PackVersionEx> fromVersions = from.Versions;
		if (fromVersions.Count>0)
		{
			// Keys are gathered first and removed after the loop, because removing entries while
			// enumerating a Dictionary throws.
			List<string> removeKeys = new List<string>();
			foreach (KeyValuePair<string, PackVersionEx> p in fromVersions)
			{
				if (to.HasPackVersion(p.Key))
				{
					to.SetPackVersion(p.Key, p.Value.version);
				}
				else
				{
					to.AddPackVersion(p.Value);
				}
			}
			Dictionary<string, PackVersionEx> toVersions = to.Versions;
			foreach (KeyValuePair<string, PackVersionEx> p in toVersions)
			{
				// Example: source {a, resources_forceupdate_x} and target {a, b,
				// resources_forceupdate_y} leave the target as {a, b, resources_forceupdate_x}; b
				// stays because its name lacks the force-update marker.
				if (p.Key.Contains(ADD_PACK_NAME)&& !fromVersions.ContainsKey(p.Key)) removeKeys.Add(p.Key);
			}
			toVersions = null;
			for (int i = 0, icount = removeKeys.Count; i < icount;++i)
			{
				to.RemovePackVersion(removeKeys[i]);
			}
			removeKeys.Clear();
			removeKeys = null;
		}
		fromVersions = null;
	}

     /// <summary>
     /// Starts one WWW request per script path at once; polling them is left to ForUpdate.
     /// </summary>
     private void StartLoading()
    {
		for(int i = 0; i < m_scriptCount; i++)
        {
			string path = GetPath(m_scriptsPath[i], m_extension, true);
            if(!string.IsNullOrEmpty(path))
            {
                ScriptInfo info = new ScriptInfo(new WWW(path), m_scriptsPath[i]);
                m_scriptsLoadList.Add(info);
			}
			else
			{
				LogForThread.Log("LoadingScript Start can not find file " + m_scriptsPath[i] + m_extension);
			}
        }
    }
	
	/// <summary>
	/// Polls only the head of the load list on each call, because the loop breaks after its first
	/// pass; the other requests keep downloading meanwhile.
	/// </summary>
	private bool ForUpdate()
    {
        bool allLoaded = true;
        if (m_scriptsLoadList.Count > 0)
        {
			int count = m_scriptsLoadList.Count;
			eLoadCompletedType loadResult;
			bool finished;
			int i = 0;
            for ( ; i < count; i++)
            {
				finished = false;
                loadResult = CheckLoad(m_scriptsLoadList[i]);
                if (loadResult == eLoadCompletedType.Success)
                {
                    // Stores the assembly under its script path before the entry is released.
                    m_scripts.Add(m_scriptsLoadList[i].path, m_scriptsLoadList[i].script);
					finished = true;
                }
                else if(loadResult == eLoadCompletedType.Fail)
                {
					finished = true;
                }
				
                if (finished)
                {
                    m_scriptsLoadList[i].Release();
                    m_scriptsLoadList.RemoveAt(i);
                    i--;
                    count--;
                }
				// With three scripts, at least three calls are needed, since each call can remove
				// at most one entry.
				break;
            }
            // An empty list at the start also returns true, so the Update state passes straight to
            // Completed.
            allLoaded = count == 0;
        }
        return allLoaded;
    }
	
 
    private void Completed()
	{
		// The main component is created before the others, and the loading UI closes only after
		// both are created.
		ActionRecordMgr.Record((int)eRecordEnum.PreLoad);
        CreateMain(m_mainScriptPath, m_mainName);
        CreateAllOther();

		StartCoroutine(DelayCloseLoading());	
    }

	public float delayCloseLoading = 1f;
    /// <summary>
    /// close loading UI
    /// </summary>
    IEnumerator DelayCloseLoading()
    {
		// Other UI elements are hidden first, and the loading UI and dialog close after
		// delayCloseLoading seconds of scaled time.
		if (m_uiManager != null)
			m_uiManager.HideOther(true);
		yield return new WaitForSeconds(delayCloseLoading);
		if (m_uiManager != null)
        {
			m_uiManager.Close();
			m_uiMessageBox.Close();
		}
    }
    
	private bool NetWorkIsEnable()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}
	
	//这完全是为了防止卡函数而写的方法
	private void SetWait(bool wait)
	{
		// true restarts the wait from zero; false sets the timer to its limit so the next EndWait
		// returns true at once.
		if (wait)
			m_waitTime = 0;
		else
			m_waitTime = m_checkWaitTime;
	}
	
	/// <summary>
	/// Example: with a 3-second limit, after SetWait(true) each call adds Time.deltaTime and
	/// returns false until 3 seconds of frames have passed.
	/// </summary>
	private bool EndWait()
	{
		if (m_waitTime >= m_checkWaitTime)
			return true;
		else
		{	
			m_waitTime += Time.deltaTime;
			return false;
		}
	}
	
	/// <summary>
	/// Lets SetState serve as a dialog or queue callback with a boxed state; any other parameter
	/// type makes the cast throw.
	/// </summary>
	private void SetState(object parm)
	{	
		SetState((eLoadingUpdateState)parm);
	}
	
	private void SetState(eLoadingUpdateState state)
	{
		m_state = state;
	}
	 
    /// <summary>
    /// Backslashes become slashes, and IsLoadAsset picks the persistent data copy over the
    /// streaming assets copy; useWWW only adds the URL scheme that WWW needs.
    /// </summary>
    public static string GetPath(string path,string extension, bool useWWW)
    {
        path = path.Replace("\\", "/");
        string fullPath = string.Empty;
        string fileName = path + extension;
        if (useWWW)
        {
			if (!AssetPackManagerEx.IsLoadAsset(fileName, true))
			{
				// The same file scheme as GameRoot's, on each platform whose WWW needs it.
				fullPath = GameRoot.StreamAssetPath() + "/" + fileName;
			}
			else
			{
                fullPath = "file:///" + Application.persistentDataPath + "/" + fileName;
			}
        }
        else
        {
            if (!AssetPackManagerEx.IsLoadAsset(fileName, true))
            {
                fullPath = Application.streamingAssetsPath + "/" + fileName;
            }
            else
            {
                fullPath = Application.persistentDataPath + "/" + fileName;
            }
        }
        Debug.Log(fullPath);
        return fullPath;
    }
    
    /// <summary>
    /// Reports the request state without blocking: a failed request is recreated from its URL until
    /// failCount reaches m_failCount, and then it counts as failed.
    /// </summary>
    private eLoadCompletedType CheckLoad(ScriptInfo info)
    {
        if (info.www.isDone)
        {
            if (info.www.error != null)
            {
                if (info.failCount < m_failCount)
                {
                    string url = info.www.url;
                    info.www.Dispose();
                    info.www = new WWW(url);
                    info.failCount ++;
                    return eLoadCompletedType.Reload;
                }
                else
                {
					LogForThread.Log(info.www.error + "  LoadScript false = " + info.path);
                    return eLoadCompletedType.Fail;
                }
            }
            else
            {
    
                string name = Path.GetFileNameWithoutExtension(info.path);
                // The bundle must hold a TextAsset named like the script file without its
                // extension, whose bytes are loaded as an assembly only once per entry.
                TextAsset ta = info.www.assetBundle.LoadAsset<TextAsset>(name);
                byte[] data = ta.bytes;
                if (info.script == null)
                {
                    info.script = Assembly.Load(data);
                }
                return eLoadCompletedType.Success;
            }
        }
        return eLoadCompletedType.Loading;
    }
 
    /// <summary>
    /// Uses the downloaded assembly when its path loaded; if the path is absent, the type is
    /// searched in loaded assemblies whose names contain "Assembly-CSharp" or "GameLib", taking the
    /// first match.
    /// </summary>
    private void CreateMain(string path,string name)
    {
        if (m_scripts.ContainsKey(path))
        {
            Assembly script = m_scripts[path];
            if (script != null)
            {
                Type clazz = script.GetType(name);
                if (clazz != null)
                {
                    gameObject.AddComponent(clazz);
                    SendMessageToMain();
                }
                else
                {
                    Debug.LogError("LoadingScript CreateMain can not find mainscript name : " + name);    
                }
            }
            else
            {
                Debug.LogError("LoadingScript CreateMain Assembly is null : " + path);
            }
        }
        else
        {
            Type type = null;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length > 0)
            {
                foreach (Assembly a in assemblies)
                {
					if (a != null && (a.FullName.Contains("Assembly-CSharp") || a.FullName.Contains("GameLib")))
                    {
                        type = a.GetType(name);
                        if (type != null)
                        {
                            break;
                        }
                    }
                }
            }
            if (type != null)
            {
                gameObject.AddComponent(type);
                SendMessageToMain();
            }
            else
            {
                Debug.LogError("LoadingScript CreateMain can not find mainscript path : " + path);
            }
        }
    }
 
    /// <summary>
    /// Each other type comes from the main script assembly and goes onto the GameObject with the
    /// same index in m_gameobjectName.
    /// </summary>
    private void CreateAllOther()
    {
		if (m_gameobjectName == null || m_otherName == null)
			return;
		if (m_gameobjectName.Length != m_otherName.Length)
			return;
		int count = m_otherName.Length;
		for (int i = 0; i < count; i ++)
		{
			CreateOther(m_gameobjectName[i], m_mainScriptPath, m_otherName[i]);
		}
    }
 
    private void CreateOther(string gameobjectName, string path, string name)
    {
        if (m_scripts.ContainsKey(path))
        {
            Assembly assembly = m_scripts[path];
            if (assembly != null)
            {
                Type type = assembly.GetType(name);
                if (type != null)
                {
                    // An existing GameObject with that name is reused; otherwise a new one is
                    // created to hold the component.
                    GameObject obj = GameObject.Find(gameobjectName);
					if (obj == null)
                    {
                        obj = new GameObject(gameobjectName);
                    }
                    obj.AddComponent(type);
                }
                else
                {
                    Debug.LogError("LoadingScript CreateOther can not find mainscript name : " + name);    
                }
            }
            else
            {
                Debug.LogError("LoadingScript CreateOther Assembly is null : " + path);
            }
        }
        else
        {
            Debug.LogError("LoadingScript CreateOther can not find mainscript path : " + path);
        }
    }
 
    private void SendMessageToMain()
    {
    }
 
	/// <summary>
	/// Builds the total-size label once; for example, 3,500,000 bytes becomes about 3417.97 KB and
	/// then 3.34 MB.
	/// </summary>
	private void LoadForceUpdateAsset()
	{
		if (m_assetManager != null)
		{
			m_assetManager.WindUpAnAccount();
			m_unit = "B";
			m_fTotalSize = m_assetManager.ProgressForceUpdateTotalSize;

			if (m_fTotalSize > 1024)
			{
				m_unit = "KB";
				m_fTotalSize /= 1024;
			}

			if (m_fTotalSize > 1024)
			{
				m_unit = "MB";
				m_fTotalSize /= 1024;
			}
			
			// Queues the forced packs before starting the load, and the completion result arrives
			// in LoadForceUpdateCompleted.
			m_assetManager.EnqueueForceUpdateAssetPackList();
			m_assetManager.LoadAssets(LoadForceUpdateCompleted);
		}
		else
		{
			LogForThread.Log("LoadingScript LoadForceUpdateAsset is null");
			// Without an asset manager, nothing more runs and the flow stays in None.
			SetState(eLoadingUpdateState.None);
		}
	}
	
	private void LoadForceUpdateCompleted(object parm)
	{
		// The parameter must be a boxed bool; true continues to script loading, and false waits
		// for the network and then reloads forced assets through ContinueLoadFromAssetManager.
		bool isComplete = (bool)parm;
		Debug.LogError("--> " + parm);
		if (isComplete)
		{
			AddUpdateAssetsCallback(new DownloadCallbackContainer(SetState, eLoadingUpdateState.InitStartLoading));
		}
		else
		{
			CheckNetworkCallback = ContinueLoadFromAssetManager;
			AddUpdateAssetsCallback(new DownloadCallbackContainer(SetState, eLoadingUpdateState.CheckNetwork));
		}
	}

	//--------------------- Down and write version file ---------------------
	private void ContinueLoadFromAssetManager(object parm)
	{
		// Continuation for CheckNetwork that restarts the forced asset download.
		SetState(eLoadingUpdateState.ReloadAssetFromAssetManager);
	}
	
	/// <summary>
	/// Continuation for CheckNetwork that restarts version checking through StartLoadVersion.
	/// </summary>
	private void ContinueLoadDecode(object parm)
	{
		SetState(eLoadingUpdateState.StartLoadVersion);
	}

	
	//--------------------- Util ---------------------
	
	private string WWWToLocal(WWW www , string fileName)
	{
		// Returns an empty string on success or the WWW error text; a request that is not yet done
		// writes nothing and also returns empty.
		string state = string.Empty;

		if (www.isDone)
		{
			if (string.IsNullOrEmpty(www.error))
			{
				string dir = Path.GetDirectoryName(fileName);
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				
				byte[] bytes = www.bytes;
				// FileMode.Create overwrites any existing file, and the directory is created first
				// because FileStream does not create it.
				FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
				fileStream.Write(bytes, 0, bytes.Length);
				fileStream.Flush();
				fileStream.Dispose();
				fileStream.Close();
				fileStream = null;
				
				if (www.assetBundle != null)
					www.assetBundle.Unload(true);
			}
			else
			{
				LogForThread.Log(www.error + "\r\n" + www.url);
				state = www.error;
			}
		}
		www = null;
		fileName = null;
		return state;
	}
	
	/// <summary>
	/// Copies the response bytes into a MemoryStream and returns null when the request is
	/// unfinished or failed, which callers treat as "file not available".
	/// </summary>
	private Stream WWWToStream(WWW www)
	{
		if (www.isDone)
		{
			if(string.IsNullOrEmpty(www.error))
			{
				byte[] data = new byte[www.bytes.Length];
				www.bytes.CopyTo(data, 0);
				MemoryStream stream = new MemoryStream(data);
				if (www.assetBundle != null)
					www.assetBundle.Unload(true);
				return stream;
			}
			else
			{
				LogForThread.Log(www.error + "\r\n" + www.url);
			}
		}
		return null;
	}
	
	private void AddUpdateAssetsCallback(DownloadCallbackContainer callback)
	{
		// Ignored when update assets are off; otherwise the state becomes ReceiveMessage so Update
		// drains the queue.
		if (!Config.Instance.UseUpdateAsset || callback == null)
			return;
		SetState(eLoadingUpdateState.ReceiveMessage);
        m_downLoadCompletedCallbackQueue.Enqueue(callback);
	}
	
	private void QuitApplication(object parm)
	{
		Application.Quit();
	}
	
	private void ShowMessageBox(UpdateAssetsCallback cancel, object cancelParm, UpdateAssetsCallback ok, object okParm)
	{
		// Any open dialog is closed first, so the new buttons replace the old callbacks.
		if (m_uiMessageBox.IsOpen)
			m_uiMessageBox.Close();
		m_uiMessageBox.Open(cancel, cancelParm, GetText(5), ok, okParm, GetText(7), GetText(4));
		DebugMessageTest("Show MessageBox Cancel = " + (cancel == null? "NULL" :cancel.Method.Name) + "      Ok = " + (ok == null? "NULL":ok.Method.Name));
	}
	private void ShowMessageBoxHint()
	{
		m_uiMessageBox.Open(null, null, null, null, null, GetText(8), GetText(4));
		DebugMessageTest("Show ShowMessageBoxHint");
	}
	private void ShowMessageVersionTooOld(string version)
	{
		// Cancel continues into the game through SetState(EnterGame); the other button opens the
		// update URL.
		m_uiMessageBox.Open(SetState, eLoadingUpdateState.EnterGame, GetText(6), onOpenUrl, null, GetText(9), GetText(11));
	   DebugMessageTest("Show ShowMessageLoadApk");
	}
	 
	private void ShowMessageBoxWaitCDNSynchronize()
	{
		// No continue option is offered here; the only action quits the application.
		m_uiMessageBox.Open(null, null, null, QuitApplication, null, GetText(10), GetText(12));
		DebugMessageTest("Show ShowMessageBoxWaitCDNSynchronize");
	}

	public void ShowMessageBoxUpdateThirdPacket(UpdateAssetsCallback lCallback, UpdateAssetsCallback rCallback, object right, string arg, bool force,float maxSize)
	{
		// A zero maxSize shows the no-size text instead of the size label, and force changes only
		// the left button's text.
		if (maxSize != 0)
		{
			string size = GetText(19) + arg + GetText(20);
			if (force)
			{
				m_uiMessageBox.Open(lCallback, null, GetText(5), rCallback, right, GetText(9), size);
			}
			else
			{
				m_uiMessageBox.Open(lCallback, null, GetText(21), rCallback, right, GetText(9), size);
			}
		}
		else
		{
			string size = GetText(22);
			if (force)
			{
				m_uiMessageBox.Open(lCallback, null, GetText(5), rCallback, right, GetText(23), size);
			}
			else
			{
				m_uiMessageBox.Open(lCallback, null, GetText(21), rCallback, right, GetText(23), size);
			}
		}
	}

	public void ShowMD5AssetsBox(UpdateAssetsCallback lCallback, UpdateAssetsCallback rCallback, string arg, float maxSize)
	{
		if (maxSize != 0)
		{
			string size = GetText(19) + arg + GetText(20);
			 m_uiMessageBox.Open(lCallback, null,  GetText(5), rCallback, null, GetText(9), size);
		}
		else
		{
			string size = GetText(22);
			m_uiMessageBox.Open(lCallback, null, GetText(5), rCallback, null, GetText(23), size);
		}
	}
	
	public void ShowNetUnconnectBox(UpdateAssetsCallback lCallback, UpdateAssetsCallback rCallback)
	{
		m_uiMessageBox.Open(lCallback, null, GetText(5), rCallback, null, GetText(7), GetText(4));
	}

	//--------------------- UI ---------------------
	public void ShowUIText(string text)
	{
		if (m_uiManager != null)
		m_uiManager.SetTips(text);
	}


	public void ShowLogicUIText(string arg, float maxSize)
	{
		// Compress progress is scaled by 50 before display; while it is zero, the download speed
		// is shown instead.
		float comp = m_assetManager.CompressProgress;
		comp *= 50;
		if (comp > 0)
		{
			if (maxSize != 0)
			{
				ShowUIText(GetText(13) + arg + ")," + GetText(14) + ":" + comp.ToString("f2") + "%");
			}
			else
			{
				ShowUIText(GetText(14) + ":" + comp.ToString("f2") + "%");
			}
		}
		else
		{
			ShowUIText(GetText(13) + arg + ") " + String.Format(GetText(24), RatelimitingMgr.G_DownLoad_Speed.ToString("0.00")));
		}
	}

	private void ShowUIProgress(float progress)
	{
		if (m_uiManager != null)
			m_uiManager.UpdateProgress(progress);
	}
	
	private void ShowForceUpdateUIProgress(float compressPercent, long doneSize, long totalSize)
	{
			string unit = "B";
			float tempSize = doneSize;
			if (tempSize > 1024)
			{
				unit = "KB";
				tempSize /= 1024;
			}

			if (tempSize > 1024)
			{
				unit = "MB";
				tempSize /= 1024;
			}
			compressPercent *= 50;
	
			// The bar shows the done size over the total size, while the label pairs the done
			// size, converted like the total, with the precomputed m_fTotalSize and m_unit.
			ShowUIProgress((float)doneSize / totalSize);
			if (compressPercent > 0)
			{
				ShowUIText(GetText(13) + tempSize.ToString("f2") + unit + " / " + m_fTotalSize.ToString("f2") + m_unit + ")," + GetText(14) + ":" + compressPercent.ToString("f2") + " %");
			}
			else
			{
				ShowUIText(GetText(13) + tempSize.ToString("f2") + unit + " / " + m_fTotalSize.ToString("f2") + m_unit + ") ");
			}
	}
	
	private void ShowCopyFileUIProgress(int index, int totalSize)
	{
		// Example: 30 of 120 files sets progress to 0.25 and shows "30 / 120".
		ShowUIProgress((float)index / totalSize);	
		ShowUIText(GetText(15) + index.ToString() + " / " + totalSize.ToString() + GetText(16));
	}
	
	void OnApplicationQuit()
	{
        // Closing the flag stops LoadVersion's copy loops, and LoadVersion is stopped by name only
        // in None, the state it runs in.
        m_flagState.Close();
		if (m_state == eLoadingUpdateState.None)
		{
			StopCoroutine("LoadVersion");
		}
		if (m_assetManager != null)
			m_assetManager.Release(true);
	}

	public void DebugMessageTest(string message)
	{
		Debug.Log(message);

	}

	public string GetText(int index)
	{
		// Indices at or above 50 clamp to the last entry, so 60 reads entry 49.
		if(index >= m_maxTextCount)
			index = m_maxTextCount - 1;
		return  m_text.TextsList[index];
	}
	void onOpenUrl(object arg)
	{
		 Application.OpenURL(m_updateUrl);
	}
	/// <summary>
	/// One file copy request holding its source URL and destination path; it starts downloading as
	/// soon as it is built.
	/// </summary>
	private  class CopyData
    {
        public WWW www;
        public string destinationPath;
        public string strUrl;
        private int failCount;
        public CopyData(string url, string des)
        {
            strUrl = url;
            www = new WWW(url);
            destinationPath = des;
        }
        
        public bool ReLoad()
        {
            // The count starts at 0, so the first two failures start a new request and the third
            // returns false, giving three attempts in all.
            ++failCount;

            if (failCount < 3)
            {
                www = new WWW(strUrl);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
