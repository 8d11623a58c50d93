using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

///<summary>
///	Attach this script as a parent to some game objects. The script will then combine the meshes at start.
/// This is useful as a performance optimization since it reduces the number of objects that needs to be rendered.
///</summary>
[AddComponentMenu("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour
{
	public void Start()
	{
		// Includes this object's own MeshFilter, so its mesh is merged too; its renderer is turned
		// off rather than its GameObject destroyed.
		Component[] filters = GetComponentsInChildren( typeof( MeshFilter ) );
		// Brings child world transforms into this object's local space, so the combined mesh lines
		// up under this transform.
		Matrix4x4 myTransform = transform.worldToLocalMatrix;
		Dictionary<Material, ArrayList> combines = new Dictionary<Material, ArrayList>();

		List<GameObject> delObj = new List<GameObject>();
		
		for( int i = 0; i < filters.Length; i++ )
		{
			MeshFilter filter = (MeshFilter)filters[i];

			Renderer curRenderer = filters[i].GetComponent<Renderer>();
			MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance ();
			instance.mesh = filter.sharedMesh;
			
			if( curRenderer != null && curRenderer.enabled && instance.mesh != null )
			{
				// Only enabled renderers with a mesh are merged; disabled or empty ones are left
				// in place and not destroyed.
				instance.transform = myTransform * filter.transform.localToWorldMatrix;
				
				Material[] materials = curRenderer.sharedMaterials;
				for( int m = 0; m < materials.Length; m++ )
				{
					// When a renderer has more materials than submeshes, the extra materials reuse
					// the last submesh. Example: 3 materials on a 2-submesh mesh map to submeshes
					// 0, 1, 1.
					instance.subMeshIndex = System.Math.Min( m, instance.mesh.subMeshCount - 1 );
					
					if( materials[m] == null )
						continue;

					if( combines.ContainsKey( materials[m] ) )
						combines[materials[m]].Add( instance );
					else
					{
						ArrayList list = new ArrayList();
						list.Add( instance );
						combines.Add( materials[m], list );
					}
				}
				// Destroying happens after the loop, so the filters array is not read after its
				// objects are gone.
				if( curRenderer.gameObject == gameObject )
					curRenderer.enabled = false;
				else
					delObj.Add( curRenderer.gameObject );
			}

		}
		
		foreach( GameObject go in delObj )
		{
			DestroyImmediate( go );
		}
		delObj.Clear();

		foreach( KeyValuePair<Material, ArrayList> kvp in combines )
		{
			MeshCombineUtility.MeshInstance[] combineInstances = (MeshCombineUtility.MeshInstance[])(kvp.Value).
				ToArray( typeof( MeshCombineUtility.MeshInstance ) );
			// With a single material the result goes onto this object itself; with several, each
			// material gets its own "Combined mesh" child.
			if( combines.Count == 1 )
			{
				if( GetComponent( typeof( MeshFilter ) ) == null )
					gameObject.AddComponent( typeof( MeshFilter ) );

				if( !GetComponent( "MeshRenderer" ) )
					gameObject.AddComponent<MeshRenderer>();
                
				((MeshFilter)GetComponent( typeof( MeshFilter ) )).mesh = MeshCombineUtility.Combine( combineInstances, generateTriangleStrips );
				GetComponent<Renderer>().material = kvp.Key;
				GetComponent<Renderer>().enabled = true;

			}
			else
			{
				// This name is what Clear searches for, so renaming it breaks Clear.
				GameObject go = new GameObject( "Combined mesh" );
				go.transform.parent = transform;
				go.transform.localScale = Vector3.one;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localPosition = Vector3.zero;
				go.AddComponent( typeof( MeshFilter ) );
				go.AddComponent<MeshRenderer>();
				go.GetComponent<Renderer>().material = kvp.Key;
				((MeshFilter)go.GetComponent( typeof( MeshFilter ) )).mesh = MeshCombineUtility.Combine( combineInstances, generateTriangleStrips );
			}
		}
	}

	// Removes all "Combined mesh" children of this object
	public void Clear()
	{
		Transform trans = this.gameObject.transform;
		
		Transform child;
		// Find returns the first match only, so the loop runs until no child with that name is
		// left.
		while( ( child = trans.Find( "Combined mesh" ) ) != null )
		{
			DestroyImmediate( child.gameObject );
		}
	}

	public bool generateTriangleStrips = true;
}
