using UnityEngine;
using Xunit;

public class SceneTests
{
	public SceneTests() { Engine.Reset(); }

	static void Run(float seconds, float step = 0.1f)
	{
		for (float t = 0; t < seconds - 1e-4f; t += step) Engine.RunFrame(step);
	}

	[Fact]
	public void HideMyselfHidesAfterItsDelay()
	{
		var go = new GameObject("fx");
		new GameObject("child").transform.parent = go.transform;
		go.SetActive(false);
		go.AddComponent<HideMyself>().DelayTime = 1f;
		go.SetActive(true);
		Run(0.5f);
		Assert.True(go.activeSelf);
		Run(0.7f);
		Assert.False(go.activeSelf);

		var parent = new GameObject("parent");
		var child = new GameObject("child");
		child.transform.parent = parent.transform;
		var hide = parent.AddComponent<HideMyself>();
		hide._state = eHideMySelfState.ChildrenOnly;
		hide.DelayTime = 0;
		Run(0.2f);
		Assert.True(parent.activeSelf);
		Assert.False(child.activeSelf);
	}
}
