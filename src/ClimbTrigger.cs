/*
 * Describes a climb area through a box collider and the destinations linked from it: where to
 * climb, drop, jump and walk, where a rope is mounted, plus action names and a layer id. In the
 * editor, OnDrawGizmos copies each destination's name into its matching string field while not
 * playing, then draws the box as a transparent mesh with a line along its local forward and right
 * axes. Vertices builds the eight world-space corners from position, collider size, local scale
 * and rotation, and the mesh draw uses them.
 */
using UnityEngine;

public class ClimbTrigger : MonoBehaviour
{
	#region 数据
	public Transform		RopeTrans;			// 手动生成绳子的挂载位置

	public string			RopeTransName;		// 编辑器使用

	#region 操作路径
	public Transform	ClimbTo;				// 攀爬信息通向的位置

	public string		ClimbToTrans;			// 编辑器使用

	public Transform	DropTo;					// 落下的位置

	public string		DropTrans;				// 编辑器使用

	public Transform[]	JumpToList;				// 跳跃的位置

	public string[]		JumpTransList;			// 编辑器使用
	#endregion

	public Transform	WalkTo;					// 水平移动的位置

	public string		WalkTrans;				// 编辑器使用

	public string[]		ClimbAction;			// 路径上的动作名称

	public int			TriggerLayerId;			// 触发器层ID, 目前0用于正常触发,1用于后摇特殊触发(如:路边跳楼之类的)

	// 区域的 Mesh 数据
	private Mesh		mesh;

	// 区域的材质
	private Material	material;

	// 区域计算出来的大小
	public Vector3	Size { get { return this.GetComponent<BoxCollider> ().size; } }

	/// <summary>
	/// Gets the vertices. [0]上左前 [1]上左后 [2]上右后 [3]上右前 [4]下左前 [5]下左后 [6]下右后 [7]下右前
	/// </summary>
	/// <value>The vertices.</value>
	public Vector3[] Vertices {
		get {
			// Each corner offsets the position by half the collider size times localScale on every
			// axis; the collider center is not used, so the box is taken as centered on the
			// transform. With size (2,4,2), scale 1 and position at the origin, p0 is (-1,-2,-1)
			// and p2 is (1,2,-1); p4 to p7 repeat p0 to p3 with +z.
			var p0 = new Vector3 (transform.position.x - Size.x / 2 * transform.localScale.x,
			                      transform.position.y - Size.y / 2 * transform.localScale.y,
			                      transform.position.z - Size.z / 2 * transform.localScale.z);
			var p1 = new Vector3 (transform.position.x - Size.x / 2 * transform.localScale.x,
			                      transform.position.y + Size.y / 2 * transform.localScale.y,
			                      transform.position.z - Size.z / 2 * transform.localScale.z);
			var p2 = new Vector3 (transform.position.x + Size.x / 2 * transform.localScale.x,
			                      transform.position.y + Size.y / 2 * transform.localScale.y,
			                      transform.position.z - Size.z / 2 * transform.localScale.z);
			var p3 = new Vector3 (transform.position.x + Size.x / 2 * transform.localScale.x,
			                      transform.position.y - Size.y / 2 * transform.localScale.y,
			                      transform.position.z - Size.z / 2 * transform.localScale.z);
			var p4 = new Vector3 (transform.position.x - Size.x / 2 * transform.localScale.x,
			                      transform.position.y - Size.y / 2 * transform.localScale.y,
			                      transform.position.z + Size.z / 2 * transform.localScale.z);
			var p5 = new Vector3 (transform.position.x - Size.x / 2 * transform.localScale.x,
			                      transform.position.y + Size.y / 2 * transform.localScale.y,
			                      transform.position.z + Size.z / 2 * transform.localScale.z);
			var p6 = new Vector3 (transform.position.x + Size.x / 2 * transform.localScale.x,
			                      transform.position.y + Size.y / 2 * transform.localScale.y,
			                      transform.position.z + Size.z / 2 * transform.localScale.z);
			var p7 = new Vector3 (transform.position.x + Size.x / 2 * transform.localScale.x,
			                      transform.position.y - Size.y / 2 * transform.localScale.y,
			                      transform.position.z + Size.z / 2 * transform.localScale.z);

			// Corners are rotated about the transform position, turning the axis-aligned box into
			// the oriented one; localScale rather than lossyScale is used, so parent scale has no
			// effect.
			p0 = RotateAroundPoint (p0, transform.position, transform.rotation);
			p1 = RotateAroundPoint (p1, transform.position, transform.rotation);
			p2 = RotateAroundPoint (p2, transform.position, transform.rotation);
			p3 = RotateAroundPoint (p3, transform.position, transform.rotation);
			p4 = RotateAroundPoint (p4, transform.position, transform.rotation);
			p5 = RotateAroundPoint (p5, transform.position, transform.rotation);
			p6 = RotateAroundPoint (p6, transform.position, transform.rotation);
			p7 = RotateAroundPoint (p7, transform.position, transform.rotation);

			return new Vector3[]{ p0, p1, p2, p3, p4, p5, p6, p7 };
		}
	}

	private void OnDrawGizmos ()
	{
		GetTransName ();
		DrawMeshNow ();
	}

	/// <summary>
	/// 获取路径位置的名字 编辑器使用
	/// </summary>
	void GetTransName ()
	{
		// Names are copied only in edit mode, so while playing the string fields keep whatever
		// names were last captured in the editor.
		if (!Application.isPlaying) {		
			if (null != JumpToList) {
				// The array is rebuilt each time to match JumpToList's length, and a null slot
				// leaves its entry null rather than empty.
				JumpTransList = new string[JumpToList.Length];
				if (JumpToList.Length != 0) {
					for (int i = 0; i < JumpToList.Length; i++) {
						if (null != JumpToList[i]) {
							JumpTransList[i] = JumpToList[i].name;
						}
					}
				}
			}		
			ClimbToTrans = (null == ClimbTo) ? string.Empty : ClimbTo.name;
			DropTrans = (null == DropTo) ? string.Empty : DropTo.name;
			WalkTrans = (null == WalkTo) ? string.Empty : WalkTo.name;
			RopeTransName = (null == RopeTrans) ? string.Empty : RopeTrans.name;
		}
	}

	public Color color = new Color (255, 0, 0, 0.8f);// 编辑器辅助显示颜色

	private void DrawMeshNow ()
	{
		if (null == mesh) {
			mesh = new Mesh ();
			// HideAndDontSave keeps this editor-only mesh out of the hierarchy and out of saved
			// data; the material below is treated the same way.
			mesh.hideFlags = HideFlags.HideAndDontSave;
		}

		if (null == material) {
			material = new Material (Shader.Find ("Custom/TranspUnlit"));
			material.hideFlags = HideFlags.HideAndDontSave;
		}
		material.color = color;
		// Vertices are assigned before triangles because Unity rejects triangle indices beyond the
		// current vertex count.
		mesh.vertices = Vertices;
		// Each face triangle is listed in both windings, so the box shows from inside and outside
		// whatever culling the shader uses.
		mesh.triangles = new int[] {
			0, 2, 1,
			1, 2, 0,
			0, 2, 3,
			3, 2, 0,
			4, 6, 5,
			5, 6, 4,
			4, 6, 7,
			7, 6, 4,
			0, 5, 1,
			1, 5, 0,
			0, 5, 4,
			4, 5, 0,
			1, 6, 5,
			5, 6, 1,
			1, 6, 2,
			2, 6, 1,
			0, 7, 4,
			4, 7, 0,
			0, 7, 3,
			3, 7, 0,
			2, 7, 6,
			6, 7, 2,
			2, 7, 3,
			3, 7, 2
		};
		var vertices = mesh.vertices;
		var uvs = new Vector2[vertices.Length];
		for (int i = 0; i < uvs.Length; i++) {
			uvs[i] = new Vector2 (vertices[i].x, vertices[i].z);
		}
		mesh.uv = uvs;
		mesh.RecalculateNormals ();
		// Every shader pass is set and drawn in turn; a pass that SetPass refuses is skipped.
		for (int i = 0; i < material.passCount; i++) {
			if (material.SetPass (i)) {
				Graphics.DrawMeshNow (mesh, Matrix4x4.identity);
			}
		}
		Gizmos.color = new Color (255, 0, 255, 255);
		Gizmos.matrix = Matrix4x4.identity;
		// Both lines pass through the transform position along the local forward and right axes,
		// each as long as the scaled box side on that axis.
		Gizmos.DrawLine (transform.position - transform.forward * Size.z / 2 * transform.localScale.z, transform.position + transform.forward * Size.z / 2 * transform.localScale.z);
		Gizmos.DrawLine (transform.position - transform.right * Size.x / 2 * transform.localScale.x, transform.position + transform.right * Size.x / 2 * transform.localScale.x);
	}

	/// <summary>
	/// 计算旋转后的位置
	/// </summary>
	/// <param name="point">Point.</param>
	/// <param name="pivot">Pivot.</param>
	/// <param name="rotation">Rotation.</param>
	static Vector3 RotateAroundPoint (Vector3 point, Vector3 pivot, Quaternion rotation)
	{
		// The offset from pivot is rotated and the pivot added back, so the point turns around
		// pivot rather than the world origin.
		return rotation * (point - pivot) + pivot;
	}
	#endregion
}
