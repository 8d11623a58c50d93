/*
 * Covers scene components: trigger relays, jump paths, climb and off-mesh-link gizmo helpers, an
 * iTween mover, mesh combining and plain data holders. Each test starts from Engine.Reset, builds
 * objects inactive so their fields are set before the components wake, and then activates them.
 * Engine.RunFrame runs Start and Update with the given time step. Message methods are called
 * through SendMessage, and EditMode turns Application.isPlaying off for the length of one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TriggerTests
{
	public TriggerTests() { Engine.Reset(); }

	/// <summary>
	/// Unity's Vector3 == allows a small tolerance, so rotated results still match; the message
	/// shows both values.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, expected + " != " + actual); }

	static GameObject Inactive(string name, Transform parent = null)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.SetActive(false);
		return go;
	}

	static void EditMode(Action draw)
	{
		bool playing = Application.isPlaying;
		Application.isPlaying = false;
		// isPlaying is restored even if the draw throws.
		try { draw(); } finally { Application.isPlaying = playing; }
	}

	[Fact]
	public void BaseTriggerRaisesContactsAndCollisionsAndKeepsATriggerBox()
	{
		var go = Inactive("trigger");
		var trigger = go.AddComponent<BaseTrigger>();
		go.SetActive(true);
		BoxCollider box = go.GetComponent<BoxCollider>();
		// The collider exists after activation but becomes a trigger only when boxCollider is
		// read. Once destroyed, the property adds a new trigger collider.
		Assert.False(box.isTrigger);
		Assert.Same(box, trigger.boxCollider);
		Assert.True(box.isTrigger);
		UnityEngine.Object.DestroyImmediate(box);
		Assert.Same(trigger.boxCollider, go.GetComponent<BoxCollider>());
		Assert.True(go.GetComponent<BoxCollider>().isTrigger);

		var log = new List<string>();
		trigger.onTriggerEnter += g => log.Add("enter " + g.name);
		trigger.onTriggerStay += g => log.Add("stay " + g.name);
		trigger.onTriggerExit += g => log.Add("exit " + g.name);
		var other = new GameObject("other", typeof(BoxCollider));
		foreach (string phase in new[] { "Enter", "Stay", "Exit" })
		{
			go.SendMessage("OnTrigger" + phase, other.GetComponent<Collider>());
			go.SendMessage("OnCollision" + phase, new Collision(other));
		}
		// OnTrigger and OnCollision messages raise the same events, so each phase appears twice.
		Assert.Equal(new[] { "enter other", "enter other", "stay other", "stay other", "exit other", "exit other" }, log);
	}

	[Fact]
	public void AirAssaultTriggerKeepsOneEntryPerRoot()
	{
		var go = Inactive("assault");
		var assault = go.AddComponent<AirAssaultTrigger>();
		var a = new GameObject("a", typeof(BeAirAssaultTrigger));
		var b = new GameObject("b", typeof(BeAirAssaultTrigger));
		// Both children are BeAirAssaultTrigger objects under the AirAssaultTrigger.
		a.transform.parent = b.transform.parent = go.transform;
		go.SetActive(true);
		Engine.RunFrame(0.1f);

		var enemy = new GameObject("enemy", typeof(BoxCollider));
		var arm = new GameObject("arm", typeof(BoxCollider));
		arm.transform.parent = enemy.transform;
		a.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		b.SendMessage("OnCollisionEnter", new Collision(arm));
		// The enemy's own collider through a and its child arm through b give a single entry: the
		// enemy's root transform.
		Assert.Equal(new[] { enemy.transform }, assault.assaultList);
		// The enemy stays listed while one of its colliders is still inside.
		b.SendMessage("OnTriggerExit", arm.GetComponent<Collider>());
		Assert.Equal(new[] { enemy.transform }, assault.assaultList);
		a.SendMessage("OnTriggerExit", enemy.GetComponent<Collider>());
		Assert.Empty(assault.assaultList);
	}

	[Fact]
	public void JumpPathsEditConvertAndLerp()
	{
		var stage = new GameObject("stage");
		stage.transform.position = new Vector3(10, 0, 0);
		stage.transform.rotation = Quaternion.Euler(0, 90, 0);
		// go sits under a stage at (10,0,0) turned 90° about y, so the path's local and world
		// values differ.
		var go = Inactive("jump", stage.transform);
		var jump = go.AddComponent<JumpTrigger>();
		var path = jump.jumpUpPath = new JumpTrigger.PathInfo { transform = go.transform };
		jump.jumpDownPath = new JumpTrigger.PathInfo();
		jump.jumpDropPath = new JumpTrigger.PathInfo();
		jump.jumpDownPath.Add(0.25f, Vector3.zero, Quaternion.identity);
		go.SetActive(true);
		Engine.RunFrame(0.1f);

		// Traced: [(2,one)], then [(1,zero),(2,one)], then three points. Removing a default
		// PathData finds nothing, and RemoveAt(2) leaves two points. The durations are 1 + 2 = 3,
		// and the trigger adds the down path's 0.25.
		path.Add(2, Vector3.one, Quaternion.identity);
		path.Insert(0, 1, Vector3.zero, Quaternion.identity);
		path.Add(9, Vector3.one, Quaternion.identity);
		path.Remove(new JumpTrigger.PathInfo.PathData());
		path.RemoveAt(2);
		Assert.Equal(2, path.count);
		Assert.Equal(3f, path.duration);
		Assert.Equal(3.25f, jump.duration);
		// Index 2 is past the end: the getters return zero or default, while GetDuration and an
		// Insert at 3 throw.
		Assert.Equal(Vector3.zero, path.GetLocalPosition(2));
		Assert.Equal(Vector3.zero, path.GetWorldPosition(2));
		Assert.Equal(default(Quaternion), path.GetLocalRotation(2));
		Assert.Equal(default(Quaternion), path.GetWorldRotation(2));
		Assert.Throws<ArgumentOutOfRangeException>(() => path.GetDuration(2));
		Assert.Throws<ArgumentOutOfRangeException>(() => path.Insert(3, 1, Vector3.zero, Quaternion.identity));

		// The world point (10,0,4) minus the stage's (10,0,0) is (0,0,4). Undoing the 90° turn
		// gives local (-4,0,0), and the world identity rotation becomes a local -90°.
		path.SetWorldPosition(1, new Vector3(10, 0, 4));
		path.SetWorldRotation(1, Quaternion.identity);
		Near(new Vector3(-4, 0, 0), path.GetLocalPosition(1));
		Assert.True(Quaternion.Euler(0, -90, 0) == path.GetLocalRotation(1));
		Near(new Vector3(10, 0, 4), path.GetWorldPosition(1));
		Assert.True(Quaternion.identity == path.GetWorldRotation(1));

		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		// Before point 0's time of 1 the values move from the ref inputs toward point 0, world
		// (10,0,0) at 90°. At t = 0.5 that is (5,0,0) and 45°.
		path.Lerp(0.5f, ref position, ref rotation);
		Near(new Vector3(5, 0, 0), position);
		Assert.True(Quaternion.Euler(0, 45, 0) == rotation);
		// At t = 1.5 the second segment, which lasts 2, is a quarter done: between (10,0,0) and
		// (10,0,4) that gives (10,0,1).
		path.Lerp(1.5f, ref position, ref rotation);
		Near(new Vector3(10, 0, 1), position);
		Assert.True(Quaternion.Lerp(Quaternion.Euler(0, 90, 0), Quaternion.identity, 0.25f) == rotation);
		// A time past the end gives the last point.
		path.Lerp(9, ref position, ref rotation);
		Near(new Vector3(10, 0, 4), position);
		Assert.True(Quaternion.identity == rotation);
	}

	[Fact]
	public void ClimbTriggerVerticesAndGizmoNames()
	{
		new Material("Shader \"Custom/TranspUnlit\" {}");
		var go = Inactive("climb");
		go.AddComponent<BoxCollider>().size = new Vector3(2, 4, 6);
		var climb = go.AddComponent<ClimbTrigger>();
		var rope = new GameObject("rope").transform;
		var ledge = new GameObject("ledge").transform;
		climb.RopeTrans = rope;
		climb.ClimbTo = ledge;
		climb.JumpToList = new[] { ledge, null };
		climb.JumpTransList = new[] { "old" };
		go.SetActive(true);
		Engine.RunFrame(0.1f);

		// v[0] is the box's minimum corner and v[6] its maximum, half of (2,4,6) each way.
		Vector3[] v = climb.Vertices;
		Near(new Vector3(-1, -2, -3), v[0]);
		Near(new Vector3(1, 2, 3), v[6]);
		go.transform.position = new Vector3(10, 0, 0);
		go.transform.localScale = new Vector3(2, 1, 1);
		go.transform.rotation = Quaternion.Euler(0, 90, 0);
		// With scale (2,1,1), (-1,-2,-3) becomes (-2,-2,-3). A 90° turn maps it to (-3,-2,2), and
		// moving it to (10,0,0) gives (7,-2,2). The same steps take (1,2,3) to (13,2,-2).
		v = climb.Vertices;
		Near(new Vector3(7, -2, 2), v[0]);
		Near(new Vector3(13, 2, -2), v[6]);

		var errors = new List<string>();
		// Plain logs are allowed; only warnings and errors are collected.
		Application.LogCallback onLog = (text, stack, type) => { if (type != LogType.Log) errors.Add(text); };
		Application.logMessageReceived += onLog;
		try
		{
			// In play mode the gizmo leaves the names unset.
			go.SendMessage("OnDrawGizmos");
			Assert.Null(climb.ClimbToTrans);
			EditMode(() => go.SendMessage("OnDrawGizmos"));
			// JumpTransList takes the length of JumpToList, with null for the null entry. Unset
			// targets give empty strings.
			Assert.Equal(new[] { "ledge", null }, climb.JumpTransList);
			Assert.Equal(new[] { "rope", "ledge", "", "" }, new[] { climb.RopeTransName, climb.ClimbToTrans, climb.DropTrans, climb.WalkTrans });
			climb.DropTo = ledge;
			ledge.name = "roof";
			// A renamed target is picked up on the next edit-mode draw.
			EditMode(() => go.SendMessage("OnDrawGizmos"));
			Assert.Equal("roof", climb.DropTrans);
			Assert.Equal("roof", climb.JumpTransList[0]);
		}
		finally { Application.logMessageReceived -= onLog; }
		Assert.Empty(errors);
	}

	[Fact]
	public void CustomOffMeshLinkNamesFollowItsEndsInEditMode()
	{
		var go = Inactive("link");
		var custom = go.AddComponent<CustomOffMeshLink>();
		// Adding CustomOffMeshLink also brings an OffMeshLink.
		var link = go.GetComponent<OffMeshLink>();
		link.startTransform = new GameObject("bottom").transform;
		go.SetActive(true);

		go.SendMessage("OnDrawGizmos");
		Assert.Null(custom.startName);
		EditMode(() => go.SendMessage("OnDrawGizmos"));
		Assert.Equal("bottom", custom.startName);
		Assert.Equal("", custom.endName);
		link.endTransform = new GameObject("top").transform;
		EditMode(() => go.SendMessage("OnDrawGizmos"));
		Assert.Equal("top", custom.endName);
	}

	[Fact]
	public void CreateITweenMovesAlongItsPath()
	{
		var route = Inactive("route");
		var path = route.AddComponent<iTweenPath>();
		path.pathName = "route";
		// Two legs of 10 units each, with m_time 2.
		path.nodes.AddRange(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(10, 0, 10) });
		route.SetActive(true);
		var go = Inactive("mover");
		go.transform.position = new Vector3(5, 5, 5);
		var mover = go.AddComponent<CreateITween>();
		mover.m_path = path;
		mover.m_time = 2;
		mover.m_loopType = iTween.LoopType.none;
		go.SetActive(true);
		var lost = Inactive("lost");
		var none = lost.AddComponent<CreateITween>();
		none.m_pathName = "nowhere";
		lost.SetActive(true);

		Engine.RunFrame(0.25f);
		// The first frame puts the mover at the first node, facing along the first leg.
		Near(Vector3.zero, go.transform.position);
		Near(Vector3.forward, go.transform.forward);
		// An unknown path name disables the mover.
		Assert.False(none.enabled);
		for (int i = 0; i < 4; i++) Engine.RunFrame(0.25f);
		// Four more quarter-second frames reach the middle node, and four more reach the end, now
		// facing along the second leg.
		Near(new Vector3(0, 0, 10), go.transform.position);
		for (int i = 0; i < 4; i++) Engine.RunFrame(0.25f);
		Near(new Vector3(10, 0, 10), go.transform.position);
		Near(Vector3.right, go.transform.forward);
	}

	static GameObject Part(Transform parent, Vector3 position, Material material, int vertexCount)
	{
		// All vertices sit at the origin, so each combined vertex equals its part's offset.
		var go = new GameObject("part", typeof(MeshFilter), typeof(MeshRenderer));
		go.transform.SetParent(parent, false);
		go.transform.localPosition = position;
		var mesh = new Mesh { vertices = new Vector3[vertexCount] };
		mesh.triangles = new[] { 0, 1, 2 };
		go.GetComponent<MeshFilter>().sharedMesh = mesh;
		go.GetComponent<MeshRenderer>().sharedMaterials = new[] { material };
		return go;
	}

	[Fact]
	public void CombineChildrenMergesByMaterialAndClears()
	{
		Material red = new Material("Shader \"red\" {}"), blue = new Material("Shader \"blue\" {}");
		var group = Inactive("group");
		group.transform.position = new Vector3(0, 5, 0);
		var combine = group.AddComponent<CombineChildren>();
		// The red parts have 3 + 3 vertices and the blue part has 4.
		var parts = new[] { Part(group.transform, new Vector3(1, 0, 0), red, 3), Part(group.transform, Vector3.zero, blue, 4), Part(group.transform, Vector3.zero, red, 3) };
		var single = Inactive("single");
		single.AddComponent<CombineChildren>();
		Part(single.transform, Vector3.zero, red, 3);
		// On an object with a mesh of its own, that mesh is merged and the object stays.
		var self = Part(null, Vector3.zero, red, 3);
		self.AddComponent<CombineChildren>();
		Part(self.transform, Vector3.zero, red, 4);
		group.SetActive(true);
		single.SetActive(true);
		Engine.RunFrame(0.1f);

		// The source parts are destroyed and compare equal to null.
		Assert.All(parts, p => Assert.True(p == null));
		var meshes = group.GetComponentsInChildren<MeshFilter>();
		Assert.Equal(new[] { "Combined mesh", "Combined mesh" }, meshes.Select(m => m.name));
		Mesh redMesh = meshes.Single(m => m.GetComponent<Renderer>().sharedMaterial == red).sharedMesh;
		Assert.Equal(6, redMesh.vertexCount);
		// The vertices are in the group's space: the first red part's (1,0,0), without the group's
		// y of 5.
		Near(new Vector3(1, 0, 0), redMesh.vertices[0]);
		Assert.Equal(4, meshes.Single(m => m.GetComponent<Renderer>().sharedMaterial == blue).sharedMesh.vertexCount);
		combine.Clear();
		Assert.Equal(0, group.transform.childCount);

		// With a single part, the mesh moves onto the object itself and no child is left.
		Assert.Equal(0, single.transform.childCount);
		Assert.Equal(3, single.GetComponent<MeshFilter>().sharedMesh.vertexCount);
		Assert.Same(red, single.GetComponent<Renderer>().sharedMaterial);

		Assert.True(self != null);
		Assert.Equal(0, self.transform.childCount);
		// The object's own 3 vertices plus its child's 4 give 7.
		Assert.Equal(7, self.GetComponent<MeshFilter>().sharedMesh.vertexCount);
		Assert.True(self.GetComponent<Renderer>().enabled);
	}

	[Fact]
	public void DataHoldersStartWithTheirOwnDefaults()
	{
		var dismember = new GameObject("body").AddComponent<DismemberDate>();
		Assert.Empty(dismember.m_originalBonePositions);
		Assert.Empty(dismember.m_originalBoneAngles);
		Assert.Empty(new OriginalIndexer().indexes);
		Assert.Empty(new OriginalVertexIndexer().vertices);
		var relations = new OriginalBoneRelationsIndexes();
		Assert.Empty(relations.parentSide.indexes);
		Assert.NotSame(relations.parentSide, relations.childrenSide);
		Assert.Empty(new OriginalSeparationVerticesUV().uvcoordInates);
		Assert.Equal(-1, new OriginalBoneChilds().index);
		Assert.Empty(new OriginalBoneChilds().childs);
		var childs = new OriginalBoneChilds(3);
		Assert.Equal(-1, childs.index);
		// The count constructor makes an array of that many nulls and still sets the index to -1.
		Assert.Equal(new Transform[3], childs.childs);

		Assert.Empty(ScriptableObject.CreateInstance<FileListHolder>().fileList);
		Assert.Empty(ScriptableObject.CreateInstance<ShaderConfigHolder>().shaderList);
		var map = ScriptableObject.CreateInstance<SceneAssetMap>();
		Assert.All(new System.Collections.ICollection[] { map.udtList, map.shaderList, map.textureList, map.materialList, map.assetList }, Assert.Empty);
	}
}
