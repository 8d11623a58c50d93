/*
 * Asset that stores the arrays of a mesh, vertices, normals, tangents, UVs, colors, triangles and
 * bone weights, as serialized data.
 */
using UnityEngine;

public class CMeshData : ScriptableObject {

	public byte type;						// 0、1.2, 3行 mesh.SetVertices(交叉数据), mesh.SetTriangles(三角形读取顺序)
	public Vector3[] vertices;
	public Vector3[] normals;
	public Vector4[] tangents;
	public Vector2[] uv;
	public Color[] colors;
	public int[] triangles;

	public BoneWeight[] boneWeights;	// bindposes 构造骨架  只存有效数据
}
