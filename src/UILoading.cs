using System;
using UnityEngine;

/// <summary>
/// The loading screen: a tips label and a progress bar on a panel, with the atlas and font that
/// UIPopDialog borrows. Both bundles load in Update, which must be called every frame until the
/// screen is up.
/// </summary>
public class UILoading
{
	private static UILoading instance;

	public static GameObject _root = null;

	public GameObject _panel = null;
	public UIAtlas _atlas = null;
	public UIFont _font = null;

	public string _panelKey = "assets/uiresources/panel/panel_ui_loading.x";
	public string _atlasKey = "assets/uiresources/atlas/atlas_ui_loading.x";

	private object _panelLoader = null;
	private object _atlasLoader = null;
	private bool _useWWW = false;

	private uiState _state = uiState.NotLoad;
	private Action _onShown = null;

	private UIPanel _uiPanel = null;
	private UILabel _tips = null;
	private UISlider _progress = null;

	// Kept so that values set before the panel is up are applied when it shows.
	private string _tipsText = null;
	private float _progressValue = 0;
	private bool _hideOther = false;

	public static UILoading Instance
	{
		get
		{
			if (instance == null)
				instance = new UILoading();

			return instance;
		}
	}

	private UILoading()
	{
		CreateUICamera();
	}

	/// <summary>
	/// Makes the root that every UI panel is put under, once.
	/// </summary>
	public static void CreateUICamera()
	{
		if (_root != null)
			return;

		_root = new GameObject("UIRoot");
		UnityEngine.Object.DontDestroyOnLoad(_root);
	}

	public static void LocalToUIRoot(GameObject go)
	{
		go.transform.parent = _root.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
	}

	public static string GetPath(string key, bool useWWW)
	{
		return LoadingScript.GetPath(key, string.Empty, useWWW);
	}

	public static void SetFont(UILabel label)
	{
		if (label != null)
			label.bitmapFont = Instance._font;
	}

	public void Open()
	{
		Open(null);
	}

	/// <summary>
	/// onShown runs once, when the screen is shown. Calls made while loading or open are ignored.
	/// </summary>
	public void Open(Action onShown)
	{
		if (_state != uiState.NotLoad && _state != uiState.Close)
			return;

		_onShown = onShown;

		if (_panel != null)
		{
			SetState(uiState.Open);
			return;
		}

		// A load still running from an earlier open is waited for, not started again.
		if (_panelLoader == null)
		{
			_useWWW = Config.Instance.UseWWWLoadAsset;
			if (_atlas == null)
				_atlasLoader = Load(_atlasKey);
			_panelLoader = Load(_panelKey);
		}
		SetState(uiState.Loading);
	}

	public void Update()
	{
		AssetBundle bundle;

		if (_atlasLoader != null && IsDone(_atlasLoader, out bundle))
		{
			_atlasLoader = null;
			if (bundle != null)
			{
				GameObject atlas = bundle.LoadAsset<GameObject>("atlas_ui_loading");
				_font = atlas.GetComponent<UIFont>();
				_atlas = atlas.GetComponent<UIAtlas>();
			}
		}

		// The panel is built after the atlas load has finished, so its sprites can take the atlas.
		if (_panelLoader != null && _atlasLoader == null && IsDone(_panelLoader, out bundle))
		{
			_panelLoader = null;
			if (bundle != null)
				CreatePanel(bundle);
		}
	}

	public void Close()
	{
		SetState(uiState.Close);
	}

	public void HideOther(bool hide)
	{
		_hideOther = hide;
		if (_panel != null)
		{
			_tips.gameObject.SetActive(!hide);
			_progress.gameObject.SetActive(!hide);
		}
	}

	public void SetTips(string text)
	{
		_tipsText = text;
		if (_tips != null)
			_tips.text = text;
	}

	public void UpdateProgress(float progress)
	{
		_progressValue = progress;
		if (_progress != null)
			_progress.value = progress;
	}

	public int GetDepth()
	{
		return _uiPanel != null ? _uiPanel.depth : 0;
	}

	private object Load(string key)
	{
		string path = GetPath(key, _useWWW);

		if (_useWWW)
			return new WWW(path);
		return AssetBundle.LoadFromFileAsync(path);
	}

	/// <summary>
	/// True once the load has finished; bundle is then the loaded bundle, or null if it failed.
	/// </summary>
	private static bool IsDone(object loader, out AssetBundle bundle)
	{
		bundle = null;
		WWW www = loader as WWW;
		if (www != null)
		{
			if (!www.isDone)
				return false;
			if (string.IsNullOrEmpty(www.error))
				bundle = www.assetBundle;
			else
				Debug.LogError("Error : " + www.error + "    Path : " + www.url);
			return true;
		}

		AssetBundleCreateRequest request = (AssetBundleCreateRequest)loader;
		if (!request.isDone)
			return false;
		bundle = request.assetBundle;
		if (bundle == null)
			Debug.LogError("Error : can not load bundle");
		return true;
	}

	private void CreatePanel(AssetBundle bundle)
	{
		_panel = UnityEngine.Object.Instantiate(bundle.LoadAsset<GameObject>("panel_ui_loading"));
		LocalToUIRoot(_panel);
		_panel.SetActive(false);

		foreach (UISprite sprite in _panel.GetComponentsInChildren<UISprite>(true))
			sprite.atlas = _atlas;

		_uiPanel = _panel.GetComponent<UIPanel>();
		_tips = _panel.transform.Find("Center/(Label)tips_label").GetComponent<UILabel>();
		_progress = _panel.transform.Find("Center/(Slider)progress_bar").GetComponent<UISlider>();
		SetFont(_tips);

		// If Close ran during the load, the panel is built but stays hidden.
		if (_state == uiState.Loading)
			SetState(uiState.Open);
	}

	/// <summary>
	/// Closing drops a pending onShown, so it never runs for an earlier open.
	/// </summary>
	private void SetState(uiState state)
	{
		_state = state;

		if (_state == uiState.Open)
		{
			_panel.SetActive(true);
			SetTips(_tipsText);
			UpdateProgress(_progressValue);
			HideOther(_hideOther);

			Action onShown = _onShown;
			_onShown = null;
			if (onShown != null)
				onShown();
		}
		else if (_state == uiState.Close)
		{
			if (_panel != null)
				_panel.SetActive(false);
			_onShown = null;
		}
	}
}
