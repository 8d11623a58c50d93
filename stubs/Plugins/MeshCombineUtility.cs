// Stand-in for MeshCombineUtility (Unity's standard-assets mesh combiner): merges meshes, each
// placed by its matrix, into one new mesh. Triangle strips are a draw-time form only, so the
// result always holds the plain triangle list.
using System.Collections.Generic;
using UnityEngine;

public class MeshCombineUtility
{
	public struct MeshInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	// Every instance's vertices (moved by its matrix), normals, uvs and the triangles of its
	// chosen submesh, the indices shifted past the vertices merged before it.
	public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> triangles = new List<int>();
		foreach (MeshInstance c in combines)
		{
			if (c.mesh == null)
				continue;
			int offset = vertices.Count;
			Vector3[] v = c.mesh.vertices;
			Vector3[] n = c.mesh.normals;
			Vector2[] t = c.mesh.uv;
			for (int i = 0; i < v.Length; i++)
			{
				vertices.Add(c.transform.MultiplyPoint(v[i]));
				normals.Add(i < n.Length ? c.transform.MultiplyVector(n[i]).normalized : Vector3.zero);
				uv.Add(i < t.Length ? t[i] : Vector2.zero);
			}
			foreach (int index in c.mesh.GetTriangles(c.subMeshIndex))
				triangles.Add(index + offset);
		}
		Mesh mesh = new Mesh();
		mesh.name = "Combined Mesh";
		mesh.vertices = vertices.ToArray();
		mesh.normals = normals.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = triangles.ToArray();
		return mesh;
	}
}
