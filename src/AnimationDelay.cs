/*
 * Keeps every child Animation and ParticleSystem stopped and hides the direct children until
 * DelayTime seconds have passed since the last reset, then shows the children and starts them all
 * together. Start gathers the components, inactive ones included, and calls Init; OnEnable repeats
 * Init only once Start has filled the arrays. Update first waits out the delay, then on each frame
 * sets StopUpdate back to true once no Animation is still playing, which halts further work until
 * ResetTime or a re-enable.
 */
using UnityEngine;

public class AnimationDelay : MonoBehaviour
{
	/// <summary>
	/// 延时时间
	/// </summary>
	public float		DelayTime;

	/// <summary>
	/// 开始时间
	/// </summary>
	private float		_StartTime;

	/// <summary>
	/// 是否延时时间完成
	/// </summary>
	private bool		_delayDone;

	[SerializeField]
	private bool		_stopUpdate;
	public bool StopUpdate {
		get {
			return _stopUpdate;
		}
		set {
			_stopUpdate = value;
		}
	}

	/// <summary>
	/// 动画列表
	/// </summary>
	private Animation[]	  m_ani;
	private ParticleSystem[] m_part;
	private int			  m_count;

	// Use this for initialization
	void Start ()
	{
		// 初始化动画和特效
		m_ani = gameObject.GetComponentsInChildren<Animation>(true);
		m_part = gameObject.GetComponentsInChildren<ParticleSystem>(true);

		Init ();
	}

	void OnEnable ()
	{
		// Before Start has run the arrays are null and Init would throw, so the first Init comes
		// from Start instead.
		if (null == m_ani || null == m_part) {
			return;
		}
		Init ();
	}

	void OnDisable ()
	{
		_stopUpdate = false;
	}

	void Init ()
	{
		m_count = m_ani.Length;
		for (int i = 0; i < m_count; i++) {
			// 设置动画自动播放为假，关闭第一帧
			if (m_ani[i].isPlaying) {
				m_ani[i].Stop ();
			}
			m_ani[i].playAutomatically = false;
		}
		for (int i = 0, imax = m_part.Length; i < imax; i++) {
			m_part[i].Stop ();
			m_part[i].enableEmission = false;
		}
		// 启动更新逻辑
		if (!_stopUpdate) {
			// ResetTime hides the children and restarts the clock; when StopUpdate is already set,
			// the children keep their state and Update stays idle.
			ResetTime ();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (_stopUpdate) {
			return;
		}
		if (!_delayDone) {
			// 延时时间
			if (Time.time - _StartTime >= DelayTime) {

				SetChildActive (transform, true);

				//设置条件需要达到
				m_count = m_ani.Length;
				for (int i = 0; i < m_count; i++) {
					m_ani[i].Play ();
				}
				for (int i = 0, imax = m_part.Length; i < imax; i++) {
					m_part[i].enableEmission = true;
					m_part[i].Play ();
				}
				_delayDone = true;
			}
		} else {
			// 如果所有动画都停止播放了
			_stopUpdate = true;
			// Only animations are checked here, so with no Animation components the flag is set on
			// the first frame after playback starts, whatever the particles are doing.
			for (int i = 0; i < m_count; i++) {
				if (m_ani[i].isPlaying) {
					_stopUpdate = false;
				}
			}
		}
	}

	/// <summary>
	/// 再次延时时间开始
	/// </summary>
	public void ResetTime ()
	{
		_StartTime = Time.time;
		_delayDone = false;
		_stopUpdate = false;

		SetChildActive (transform, false);
	}

	/// <summary>
	/// 设置单位是否显示
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="active">If set to <c>true</c> active.</param>
	private void SetChildActive (Transform target, bool active)
	{
		for (int i = target.childCount, j = 0; j < i; j ++) {
			target.GetChild (j).gameObject.SetActive (active);
		}
	}
}
