using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EffectTests
{
	public EffectTests() { Engine.Reset(); }

	static void Run(float seconds, float step = 0.1f)
	{
		// The 1e-4 margin stops float drift from adding a frame. Ten steps of 0.1 can sum to
		// something like 0.9999999, which without the margin would still pass the test and run an
		// eleventh frame.
		for (float t = 0; t < seconds - 1e-4f; t += step) Engine.RunFrame(step);
	}

	// An inactive object, so a test can set fields before Awake, as a scene does.
	static GameObject Inactive(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	static MeshRenderer WithMaterial(GameObject go, params Material[] materials)
	{
		var r = go.AddComponent<MeshRenderer>();
		// With no materials given, one material without a shader fills slot 0.
		r.sharedMaterials = materials.Length > 0 ? materials : new[] { new Material((Shader)null) };
		return r;
	}

	// A sheet of w x h one-pixel cells; cell k, counted from the top left, has red k and alpha a0 + k.
	static Texture2D Sheet(int w, int h, float a0)
	{
		var tex = new Texture2D(w, h);
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
				tex.SetPixel(x, y, new Color((h - 1 - y) * w + x, 0, 0, a0 + (h - 1 - y) * w + x));
		return tex;
	}

	[Fact]
	public void AnimationDelayShowsChildrenAfterItsDelayAgainOnResetAndReEnable()
	{
		var go = Inactive("fx");
		Animation anim = new GameObject("a").AddComponent<Animation>();
		anim.transform.parent = go.transform;
		ParticleSystem ps = new GameObject("p").AddComponent<ParticleSystem>();
		ps.transform.parent = go.transform;
		var delay = go.AddComponent<AnimationDelay>();
		delay.DelayTime = 1f;
		go.SetActive(true);
		System.Action<bool> shown = on =>
		{
			Assert.Equal(on, anim.gameObject.activeSelf && ps.gameObject.activeSelf);
			Assert.Equal(on, anim.isPlaying && ps.isPlaying && ps.enableEmission);
		};
		// With a delay of 1, two 0.5 s frames still leave the children hidden. They appear on the
		// next frame.
		Run(1f, 0.5f);
		shown(false);
		Assert.False(anim.playAutomatically);
		Run(0.5f, 0.5f);
		shown(true);

		delay.ResetTime();
		Run(0.5f, 0.5f);
		Assert.False(anim.gameObject.activeSelf);
		Run(0.5f, 0.5f);
		shown(true);

		// Disabling and enabling again restarts the delay: the children are hidden at once and
		// shown once it has passed.
		go.SetActive(false);
		go.SetActive(true);
		shown(false);
		Run(1f, 0.5f);
		shown(true);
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
		// The 1 s delay is crossed during this second run, at 1.2 s in total.
		Run(0.7f);
		Assert.False(go.activeSelf);

		var parent = new GameObject("parent");
		var child = new GameObject("child");
		child.transform.parent = parent.transform;
		var hide = parent.AddComponent<HideMyself>();
		// ChildrenOnly with a delay of 0 hides the child but keeps the parent active. The object
		// left at default settings is still active after 0.2 s.
		hide._state = eHideMySelfState.ChildrenOnly;
		hide.DelayTime = 0;
		var never = new GameObject("never");
		never.AddComponent<HideMyself>();
		Run(0.2f);
		Assert.True(parent.activeSelf);
		Assert.False(child.activeSelf);
		Assert.True(never.activeSelf);
	}

	[Fact]
	public void FixingBP_BuffKeepsOnlyTheBuffsHeight()
	{
		var go = Inactive("body");
		var buff = new GameObject("BP_Buff");
		buff.transform.parent = new GameObject("spine").transform;
		buff.transform.parent.parent = go.transform;
		buff.transform.localPosition = new Vector3(1, 2, 3);
		// The buff is a grandchild under spine, so the component has to find it below its direct
		// children.
		go.AddComponent<FixingBP_Buff>();
		go.SetActive(true);
		Engine.RunFrame(0.1f);
		Vector3 p = buff.transform.localPosition;
		Assert.Equal(new[] { 0f, 2f, 0f }, new[] { p.x, p.y, p.z });
	}

	[Fact]
	public void SM_UVScrollerScrollsItsOwnMaterialCopy()
	{
		var shared = new Material((Shader)null);
		var go = Inactive("water");
		var r = WithMaterial(go, new Material((Shader)null), shared);
		var scroll = go.AddComponent<SM_UVScroller>();
		scroll.targetMaterialSlot = 1;
		scroll.speedX = 1;
		go.SetActive(true);
		// Four 0.25 s frames at speedX 1 give offset x = 1. Renderer.materials hands out
		// per-renderer copies, so the shared material's offset stays 0.
		Run(1f, 0.25f);
		Vector2 offset = r.materials[1].GetTextureOffset("_MainTex");
		Assert.Equal(new[] { 1f, 0.5f }, new[] { offset.x, offset.y });
		Assert.Equal(0f, shared.GetTextureOffset("_MainTex").y);
	}

	[Fact]
	public void TextureUVAnimationPlaysCellsTopRowFirstThenDestroysItself()
	{
		foreach (int loops in new[] { 1, -1 })
		{
			var go = Inactive("flash");
			var r = WithMaterial(go);
			var uv = go.AddComponent<TextureUVAnimation>();
			uv.mTex = Sheet(2, 2, 0);
			// The shown pixels have alpha 10 + k, which only mBack holds, so each cell texture
			// takes its alpha from mBack.
			uv.mBack = Sheet(2, 2, 10);
			uv.mTilingsX = uv.mTilingsY = 2;
			uv.changeInterval = 0.5f;
			uv.LoopTimes = loops;
			go.SetActive(true);
			// Two 0.5 s frames pass with the renderer off before the first cell appears.
			Run(1f, 0.5f);
			Assert.False(r.enabled);
			var shown = new List<string>();
			Texture2D cell = null;
			// go converts to false once it is destroyed. A single loop therefore stops after four
			// cells, while an endless one uses all five frames and wraps back to cell 0.
			for (int i = 0; i < 5 && go; i++)
			{
				Engine.RunFrame(0.5f);
				cell = (Texture2D)r.material.mainTexture;
				Color c = cell.GetPixel(0, 0);
				shown.Add(c.r + ":" + c.a);
			}
			Assert.True(r.enabled);
			Assert.Equal(loops == 1 ? "0:10 1:11 2:12 3:13" : "0:10 1:11 2:12 3:13 0:10", string.Join(" ", shown));
			Assert.Equal(loops == -1, (bool)go);
			// The cell texture it made goes with it.
			Assert.Equal(loops == -1, (bool)cell);
		}
	}

	static ReadArrayTexture SheetAnimation(ReadArrayTexture.ReadOrder order, ReadArrayTexture.Mode mode)
	{
		var go = Inactive("sheet");
		WithMaterial(go);
		var a = go.AddComponent<ReadArrayTexture>();
		a.m_row = 2;
		a.m_column = 3;
		a.m_targetTex = Sheet(3, 2, 0);
		a.m_readOrder = order;
		a.m_mode = mode;
		return a;
	}

	// Per frame: the cell on show, or "-" while alpha is 0.
	static string Play(ReadArrayTexture a, int frames, float step = 0.1f)
	{
		a.gameObject.SetActive(true);
		var shown = new List<string>();
		for (int i = 0; i < frames; i++)
		{
			Engine.RunFrame(step);
			Material m = a.GetComponent<Renderer>().material;
			Vector2 o = m.GetTextureOffset("_MainTex");
			// In uvOffset mode the cell is recovered from the offset, with 3 columns and a y
			// offset of 0.5 on the top row. Offset (1/3, 0.5) gives round(1 + 3 * 0) = 1, and (0,
			// 0) gives 3.
			shown.Add(m.GetColor("_Color").a == 0 ? "-" : a.m_mode == ReadArrayTexture.Mode.pixel
				? ((Texture2D)m.mainTexture).GetPixel(0, 0).r.ToString() : System.Math.Round(o.x * 3 + 3 * (1 - o.y * 2)).ToString());
		}
		return string.Join(" ", shown);
	}

	[Fact]
	public void ReadArrayTextureReadsTheSheetInEachOrder()
	{
		// U2D reads down each column in turn, and D2U is its exact reverse.
		var orders = new Dictionary<ReadArrayTexture.ReadOrder, string> {
			{ ReadArrayTexture.ReadOrder.L2R, "0 1 2 3 4 5" }, { ReadArrayTexture.ReadOrder.R2L, "5 4 3 2 1 0" },
			{ ReadArrayTexture.ReadOrder.U2D, "0 3 1 4 2 5" }, { ReadArrayTexture.ReadOrder.D2U, "5 2 4 1 3 0" } };
		foreach (var order in orders)
			Assert.Equal(order.Value, Play(SheetAnimation(order.Key, ReadArrayTexture.Mode.pixel), 6));

		// The cut cell textures go with the component.
		var pixel = SheetAnimation(ReadArrayTexture.ReadOrder.L2R, ReadArrayTexture.Mode.pixel);
		Play(pixel, 1);
		Texture cell = pixel.GetComponent<Renderer>().material.mainTexture;
		Object.Destroy(pixel.gameObject);
		// Compared with null, a destroyed texture counts as null, as in Unity.
		Assert.True(cell == null);
	}

	[Fact]
	public void ReadArrayTextureWaitsItsDelayThenLoopsFromItsStartIndex()
	{
		var uv = SheetAnimation(ReadArrayTexture.ReadOrder.L2R, ReadArrayTexture.Mode.uvOffset);
		uv.m_startIndex = 4;
		uv.m_loopNum = 2;
		uv.m_delayTime = 2;
		// Start index 4 with two loops plays 4 5 twice. The dashes are the 2-frame delay before
		// and alpha 0 after the loops end.
		Assert.Equal("- - 4 5 4 5 - -", Play(uv, 8));
		Material m = uv.GetComponent<Renderer>().material;
		Assert.Same(uv.m_targetTex, m.mainTexture);
		// uvOffset keeps the whole sheet and scales it to one cell, so 2 rows give a y scale of
		// 0.5.
		Assert.Equal(0.5f, m.GetTextureScale("_MainTex").y);

		var timed = SheetAnimation(ReadArrayTexture.ReadOrder.L2R, ReadArrayTexture.Mode.pixel);
		timed.m_useFrame = false;
		timed.m_delaySecond = 0.25f;
		// With frame counting off the delay is timed, and 0.25 s at 0.1 s frames leaves three
		// hidden frames before cell 0.
		Assert.Equal("- - - 0 1", Play(timed, 5));
	}

	[Fact]
	public void CreateShaderParticleAddBuildsAShaderPerDepth()
	{
		var tex = new Texture2D(1, 1);
		CreateShaderParticleAdd particle = null;
		// Depth is clamped to -10..10 and added to 3000 for the render queue, and the shader name
		// carries the signed, clamped value. For example, 15 gives "+10" and 3010.
		foreach (var depth in new[] { (3, "+3", 3003), (0, "+0", 3000), (-2, "-2", 2998), (15, "+10", 3010), (-15, "-10", 2990) })
		{
			var go = Inactive("particle");
			go.AddComponent<MeshRenderer>();
			particle = go.AddComponent<CreateShaderParticleAdd>();
			particle.m_depth = depth.Item1;
			particle.m_particleTexture = tex;
			go.SetActive(true);
			Engine.RunFrame(0.1f);
			Material m = go.GetComponent<Renderer>().material;
			Assert.Equal("MyMobile/Particles/ParticleAdd Diff" + depth.Item2, m.shader.name);
			Assert.Equal(depth.Item3, m.renderQueue);
			Assert.Same(tex, m.mainTexture);
			Assert.Equal(0.5f, m.GetColor("_Alpha").a);
		}

		Renderer r = particle.GetComponent<Renderer>();
		// After depth changes to 7, the next frame moves the queue to 3007 while the color set
		// here and the texture are kept.
		r.material.SetColor("_Color", new Color(1, 0, 0, 1));
		particle.m_depth = 7;
		Engine.RunFrame(0.1f);
		Assert.Equal(3007, r.material.renderQueue);
		Assert.Equal(0f, r.material.GetColor("_Color").g);
		Assert.Same(tex, r.material.mainTexture);
	}

	[Fact]
	public void SetQueueSetsChildMaterialsOrOnlyTheTrails()
	{
		var shared = new Material((Shader)null);
		var go = Inactive("fx");
		var child = new GameObject("a");
		child.transform.parent = go.transform;
		WithMaterial(child, shared);
		// With no trails, the queue goes onto the child's shared material itself.
		go.AddComponent<SetQueue>()._queue = 3100;
		go.SetActive(true);
		Assert.Equal(3100, shared.renderQueue);

		var trailed = Inactive("trailed");
		var own = new Material((Shader)null);
		WithMaterial(trailed, own);
		var trail = new GameObject("trail").AddComponent<TrailManange>();
		trail.Mater = new Material((Shader)null);
		var queue = trailed.AddComponent<SetQueue>();
		queue._queue = 3200;
		// With trails listed, only the trail's material changes, and the object's own material
		// stays at 2000.
		queue._trails = new[] { trail };
		trailed.SetActive(true);
		Assert.Equal(3200, trail.Mater.renderQueue);
		Assert.Equal(2000, own.renderQueue);

		var none = Inactive("none");
		WithMaterial(none, own);
		// A SetQueue left at its defaults changes nothing.
		none.AddComponent<SetQueue>();
		none.SetActive(true);
		Assert.Equal(2000, own.renderQueue);
	}

	[Fact]
	public void UGUIAutoAdpteChoosesWidthOrHeightByScreen()
	{
		// 2436x1125 (ratio about 2.17) expects match 1, and 1024x768 (about 1.33) expects 0.
		foreach (var screen in new[] { (2436, 1125, 1f), (1024, 768, 0f) })
		{
			Screen.width = screen.Item1;
			Screen.height = screen.Item2;
			var go = Inactive("canvas");
			var adapt = go.AddComponent<UGUIAutoAdpte>();
			adapt.canvas = go.AddComponent<CanvasScaler>();
			go.SetActive(true);
			Assert.Equal(screen.Item3, adapt.canvas.matchWidthOrHeight);
		}
		Screen.width = 1280;
		Screen.height = 720;
	}

	[Fact]
	public void MiniJsonExtensionsDecodeObjectsAndArraysElseNull()
	{
		// Numbers decode as double, so 1 comes back as 1.0. Text that is not JSON, or is JSON of
		// the other kind, gives null.
		Hashtable table = "{\"a\":[1,\"b\"]}".hashtableFromJson();
		Assert.Equal(new object[] { 1.0, "b" }, ((ArrayList)table["a"]).ToArray());
		Assert.Equal(2, "[1,{}]".arrayListFromJson().Count);
		Assert.Equal("{\"k\":\"v\"}", new Dictionary<string, string> { { "k", "v" } }.toJson());
		Assert.Null("not json".hashtableFromJson());
		Assert.Null("[1]".hashtableFromJson());
		Assert.Null("{}".arrayListFromJson());
	}
}
