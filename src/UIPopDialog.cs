/*
 * Shows a singleton two-button prompt whose panel comes from an asset bundle, loaded through WWW
 * or AssetBundle.LoadFromFileAsync as Config chooses. Open stores the texts and callbacks and, if
 * no panel exists yet, starts the load and enters Loading. Update must then be called each frame:
 * it polls the loader, builds the panel once UILoading's atlas exists, and opens it if the state
 * is still Loading. Opening runs Init, which finds the child buttons and labels by path, wires the
 * clicks and fills the texts. A click runs its callback, then Close hides the panel and drops both
 * callbacks and arguments.
 */
using System;
using UnityEngine;

	public class UIPopDialog
	{
		private static UIPopDialog instance;
	
		public GameObject _panel = null;
		public GameObject _panelRoot = null;
	
		public UILabel leftLabel = null;
		public UILabel rightLabel = null;
		public UILabel tipsLabel = null;
		public UIButton leftButton = null;
		public UIButton rightButton = null;
	
		private string tipsText = null;
		private string leftText = null;
		private string rightText = null;
	
		private object leftParm = null;
		private object rightParm = null;
	
		private UpdateAssetsCallback leftButtonCallback = null;
		private UpdateAssetsCallback rightButtonCallback = null;
	
		/// <summary>
		/// Moves NotLoad to Loading to Open, and from Open to Close and back; Open and Update check
		/// it to decide what to do.
		/// </summary>
		private uiState _state = uiState.NotLoad;
	
		private GameObject _root = null;

		public string _panelKey = "assets/uiresources/panel/panel_ui_loadassetmsb.x";
		
		private WWW _panelLoader = null;
		private AssetBundleCreateRequest _panelLoaderRequest = null;

		public AssetBundle _panelAB = null;

		private bool _useWWW = false;
		public bool IsOpen
		{
			get { return _state == uiState.Open; }
		}
	
		public static UIPopDialog Instance
		{
			get
			{
				if (instance == null)
					instance = new UIPopDialog();
	
				return instance;
			}
		}
	
		/// <summary>
		/// UILoading.CreateUICamera is expected to set UILoading._root; while _root is null, Open
		/// returns without doing anything.
		/// </summary>
		private UIPopDialog()
		{
			UILoading.CreateUICamera();
	
			_root = UILoading._root;
	
			_state = uiState.NotLoad;
		}
	
		/// <summary>
		/// Each lookup runs only while its field is null, so the searches happen once. If any path
		/// is missing, the dialog closes and Init stops, so the steps after these blocks can rely
		/// on all five references.
		/// </summary>
		private void Init()
		{
			if (leftButton == null)
			{
				Transform leftButtonTrans = _panel.transform.Find("Center/Panel/Buttons/(Button)NoButton");
				if (leftButtonTrans != null)
				{
					leftButton = leftButtonTrans.GetComponent<UIButton>();
					if (leftButton == null)
						leftButton = leftButtonTrans.gameObject.AddComponent<UIButton>();

					UIEventListener.Get(leftButton.gameObject).onClick = OnClickButtonLeft;
				}
				else
				{
					SetState(uiState.Close);
					return;
				}
			}
	
			if (leftLabel == null)
			{
				Transform leftLabelTrans = _panel.transform.Find("Center/Panel/Buttons/(Button)NoButton/(Label)no_button_label");
				if (leftLabelTrans != null)
				{
					leftLabel = leftLabelTrans.GetComponent<UILabel>();
					UILoading.SetFont(leftLabel);
				}
				else
				{
					SetState(uiState.Close);
					return;
				}
			}
	
			if (rightButton == null)
			{
				Transform rightButtonTrans = _panel.transform.Find("Center/Panel/Buttons/(Button)YesButton");
				if (rightButtonTrans != null)
				{
					rightButton = rightButtonTrans.GetComponent<UIButton>();
					if (rightButton == null)
						rightButton = rightButtonTrans.gameObject.AddComponent<UIButton>();

					UIEventListener.Get(rightButton.gameObject).onClick = OnClickButtonRight;
				}
				else
				{
					SetState(uiState.Close);
					return;
				}
			}
	
			if (rightLabel == null)
			{
				Transform rightLabelTrans = _panel.transform.Find("Center/Panel/Buttons/(Button)YesButton/(Label)yes_button_label");
				if (rightLabelTrans != null)
				{
					rightLabel = rightLabelTrans.GetComponent<UILabel>();
					UILoading.SetFont(rightLabel);
				}
				else
				{
					SetState(uiState.Close);
					return;
				}
			}
	
			if (tipsLabel == null)
			{
				Transform tipsTrans = _panel.transform.Find("Center/Panel/Content/(Label)content_label");
				if (tipsTrans != null)
				{
					tipsLabel = tipsTrans.GetComponent<UILabel>();
					UILoading.SetFont(tipsLabel);
				}
				else
				{
					SetState(uiState.Close);
					return;
				}
			}
	
			// Without a left callback, the left button is hidden and the right one moves to its
			// parent's origin. Otherwise the right button goes to a fixed offset beside the left
			// one.
			bool setCenter = false;
	
			if (leftButtonCallback == null)
			{
				leftButton.gameObject.SetActive(false);
				setCenter = true;
			}
			else
			{
				leftButton.gameObject.SetActive(true);
			}
	
			if (setCenter)
			{
				rightButton.gameObject.transform.localPosition = Vector3.zero;
			}
			else
			{
				rightButton.gameObject.transform.localPosition = new Vector3(127.82f, -20, 0);
			}
	
			// The labels are set by now, so SetTips writes the stored texts straight into them.
			SetTips(leftText, rightText, tipsText);
		}

		/// <summary>
		/// Only starts the request; Update finishes it. The request goes into the field that
		/// matches _useWWW, which is the same field Update polls.
		/// </summary>
		private void LoadPanel()
		{
			string panelPath = UILoading.GetPath(_panelKey, _useWWW);

			if (_useWWW)
				_panelLoader = new WWW(panelPath);
			else
				_panelLoaderRequest = AssetBundle.LoadFromFileAsync(panelPath);
		}

		/// <summary>
		/// Nothing advances until UILoading's atlas is non-null, so a finished load waits here
		/// until the atlas arrives.
		/// </summary>
		public void Update()
		{
			if (_useWWW)
			{
				if (_panelLoader != null && UILoading.Instance._atlas != null)
				{
					if (_panelLoader.isDone)
					{
						if(!string.IsNullOrEmpty(_panelLoader.error))
						{
							Debug.LogError("Error : " + _panelLoader.error + "    Path : " + _panelLoader.url);
							_panelLoader.Dispose();
							_panelLoader = null;
							// Closed, so a later Open loads the panel again.
							SetState(uiState.Close);
							return;
						}
						// The bundle is kept so that Open can instantiate the panel again without
						// reloading it.
						_panelAB = _panelLoader.assetBundle;
						_panelLoader.Dispose();
						_panelLoader = null;

						_panel = UnityEngine.Object.Instantiate(_panelAB.LoadAsset<GameObject>("panel_ui_loadassetmsb"));

						if (_panel != null)
						{
							UILoading.LocalToUIRoot(_panel);
							// Stays hidden until SetState(Open) activates it.
							_panel.SetActive(false);

							UISprite[] sprites = _panel.GetComponentsInChildren<UISprite>(true);
							foreach (var sprite in sprites)
								sprite.atlas = UILoading.Instance._atlas;

							UIPanel panel = _panel.GetComponent<UIPanel>();
							if (panel != null)
							{
								// One above UILoading's depth, so the dialog draws over that UI.
								panel.depth = UILoading.Instance.GetDepth() + 1;
							}

							Transform panelRootTrans = _panel.transform.Find("Center/Panel");
							if (panelRootTrans != null)
								_panelRoot = panelRootTrans.gameObject;

							// Opens only if still Loading. If Close ran during the load, the panel
							// is built but stays hidden, and the next Open shows it at once.
							if (_state == uiState.Loading && panel && panelRootTrans != null)
								SetState(uiState.Open);
						}
					}
				}
			}
			else
			{
				if (_panelLoaderRequest != null && UILoading.Instance._atlas != null)
				{
					if (_panelLoaderRequest.isDone)
					{
						// A null bundle means the file load failed.
						_panelAB = _panelLoaderRequest.assetBundle;
						_panelLoaderRequest = null;

						if (_panelAB == null)
						{
							// Closed, so a later Open loads the panel again.
							SetState(uiState.Close);
							return;
						}

						_panel = UnityEngine.Object.Instantiate(_panelAB.LoadAsset<GameObject>("panel_ui_loadassetmsb"));

						if (_panel != null)
						{
							UILoading.LocalToUIRoot(_panel);
							_panel.SetActive(false);

							Debug.Log("UILoading.Instance._atlas = " + UILoading.Instance._atlas);
							UISprite[] sprites = _panel.GetComponentsInChildren<UISprite>(true);
							foreach (var sprite in sprites)
								sprite.atlas = UILoading.Instance._atlas;

							UIPanel panel = _panel.GetComponent<UIPanel>();
							if (panel != null)
							{
								panel.depth = UILoading.Instance.GetDepth() + 1;
							}

							Transform panelRootTrans = _panel.transform.Find("Center/Panel");
							if (panelRootTrans != null)
								_panelRoot = panelRootTrans.gameObject;

							if (_state == uiState.Loading && panel && panelRootTrans != null)
								SetState(uiState.Open);
						}
					}
				}
			}
		}

		public void Close()
		{
			SetState(uiState.Close);
		}
	
		public void Open(UpdateAssetsCallback lCallback, object lArg, string lText
			, UpdateAssetsCallback rCallback, object rArg, string rText
			, string tips)
		{
			// Read again on every call, so each new load follows the current setting.
			_useWWW = Config.Instance.UseWWWLoadAsset;

			if (_root == null)
				return;
	
			// Calls made while Loading or Open are ignored, so the first caller's texts and
			// callbacks stay in place.
			if (_state == uiState.NotLoad || _state == uiState.Close)
			{
				leftButtonCallback = lCallback;
				leftParm = lArg;
				leftText = lText;
		
				rightButtonCallback = rCallback;
				rightParm = rArg;
				rightText = rText;

				tipsText = tips;
	
				if (_panel == null)
				{
					if (_panelAB == null)
					{
						// Prevents a second request while one is still pending.
						if (_panelLoader == null && _panelLoaderRequest == null)
						{
							LoadPanel();
							SetState(uiState.Loading);
						}
					}
					else
					{
						// The bundle exists but the panel does not, so the panel is built at once.
						// Unlike Update, this path applies the atlas only if it is already
						// present.
						_panel = UnityEngine.Object.Instantiate(_panelAB.LoadAsset<GameObject>("panel_ui_loadassetmsb"));
						if (_panel != null)
						{
							UILoading.LocalToUIRoot(_panel);
							_panel.SetActive(false);

							if (UILoading.Instance._atlas != null)
							{
								UISprite[] sprites = _panel.GetComponentsInChildren<UISprite>(true);
								foreach (var sprite in sprites)
									sprite.atlas = UILoading.Instance._atlas;
							}

							Transform panelRootTrans = _panel.transform.Find("Center/Panel");

							if (panelRootTrans != null)
								_panelRoot = panelRootTrans.gameObject;

							UIPanel panel = _panel.GetComponent<UIPanel>();
							if (panel != null && panelRootTrans != null)
							{
								panel.depth = UILoading.Instance.GetDepth() + 1;
								SetState(uiState.Open);
							}
						}
					}
				}
				else
					SetState(uiState.Open);
			}
		}
	
		/// <summary>
		/// Does nothing without a callback. During the call the state is still Open, so an Open
		/// made from inside the callback is ignored, and the Close that follows hides the dialog.
		/// </summary>
		private void OnClickButtonLeft(GameObject source)
		{
			if (leftButtonCallback != null)
			{
				leftButtonCallback(leftParm);
				leftButtonCallback = null;
				leftParm = null;
	
				Close();
			}
		}
	
		private void OnClickButtonRight(GameObject source)
		{
			if (rightButtonCallback != null)
			{
				rightButtonCallback(rightParm);
				rightButtonCallback = null;
				rightParm = null;
	
				Close();
			}
		}
	
		/// <summary>
		/// Opening assumes _panel and _panelRoot are set; the callers reach it only after both have
		/// been found.
		/// </summary>
		private void SetState(uiState state)
		{
			_state = state;
	
			if (_state == uiState.Open)
			{
				_panel.SetActive(true);
				_panelRoot.SetActive(true);
				Init();
			}
			else if (_state == uiState.Close)
			{
				if (_panel != null)
					_panel.SetActive(false);
				if (_panelRoot != null)
					_panelRoot.SetActive(false);
				// Clearing the callbacks means a later click on a stale button does nothing. The
				// stored texts are kept.
				leftParm = null;
				rightParm = null;
				leftButtonCallback = null;
				rightButtonCallback = null;
			}
		}
	
		/// <summary>
		/// When a label is not found yet, its text is saved in the field, and Init later passes it
		/// back through here.
		/// </summary>
		private void SetTips(string left, string right, string tips)
		{
			
			if (leftLabel != null)
				leftLabel.text = left;
			else
				leftText = left;
	
			if (rightLabel != null)
				rightLabel.text = right;
			else
				rightText = right;
	
			if (tipsLabel != null)
				tipsLabel.text = tips;
			else
				tipsText = tips;
		}
	}
