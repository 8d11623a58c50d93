// Stand-in for the NGUI widgets the scripts use (UILabel, UIButton, UISprite, UIPanel, UISlider,
// UIAtlas, UIFont, UIEventListener). Nothing is drawn: each widget only keeps its state.
// A click is the host calling UIEventListener.Get(button).onClick(button).
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text;
	public UIFont bitmapFont;
}

public class UIButton : MonoBehaviour
{
}

public class UISprite : MonoBehaviour
{
	public UIAtlas atlas;
}

public class UIPanel : MonoBehaviour
{
	public int depth;
}

public class UISlider : MonoBehaviour
{
	private float mValue;

	// The slider's fill, from 0 to 1.
	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UIAtlas : MonoBehaviour
{
}

public class UIFont : MonoBehaviour
{
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	// The object's listener, added when it has none.
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null)
			listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
