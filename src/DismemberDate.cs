/*
 * Holds serialized per-bone data for a skinned mesh: original bone positions and angles, per-bone
 * triangle, vertex and UV index lists, bone parent and joint links, and bone child lists, plus the
 * renderer, material, particle objects and a fixer transform with its angles. The helper classes
 * below wrap arrays in serializable objects so Unity can store these arrays of arrays in a scene
 * or prefab.
 */
using UnityEngine;
using System.Collections.Generic;

public class DismemberDate : MonoBehaviour {

	public SkinnedMeshRenderer m_skinnedMeshRenderer;
	public Material m_material;
    public Vector3[] m_originalBonePositions = new Vector3[0];
    public Vector3[] m_originalBoneAngles = new Vector3[0];
    public GameObject m_particleparent;
    public GameObject m_particlechild;
    public Transform m_fixer;
    public Vector3 m_fixerEuler;

    public OriginalIndexer[] m_rigidbodyConnections ;

    public OriginalIndexer[] m_boneTriangles ;

    public OriginalIndexer[] m_boneTrianglesIndexes ;

    public OriginalIndexer[] m_boneFullTrianglesIndexes ;

    public OriginalIndexer[] m_boneVertices ;

    public OriginalVertexIndexer[] m_boneVerticesFullIndex ;

    public OriginalIndexer[] m_boneSeparationVertices ;

    public OriginalSeparationVerticesUV[] m_boneSeparationVerticesUV ;

    public OriginalIndexer[] m_boneseparationPatchTriangleIndexes ;

    public List<Transform> m_boneIndexes ;

    public int[] m_boneIndexesParents ;

    public int[] m_boneIndexesCharacterJointConnect ;

    public OriginalBoneRelationsIndexes[] m_boneRelationsIndexes ;

    public Vector2[] m_boneSeparationSubMeshHelper ;

    public int m_parallelCutCounter ;

    public List<Transform> m_cutPartScache ;

    public List<OriginalBoneChilds> m_boneChilds ;

}

[System.Serializable]
public class OriginalIndexer
{
    /// <summary>
    /// Wrapping int[] in a serializable class lets fields such as OriginalIndexer[] act as stored
    /// arrays of arrays; the constructor starts it empty rather than null.
    /// </summary>
    public int[] indexes;

    public OriginalIndexer()
    {
        indexes = new int[0];
    }
}


[System.Serializable]
public class OriginalVertexIndexer
{
    public int[] verticesIndexes;
    public OriginalIndexer[] vertices;

    public OriginalVertexIndexer()
    {
        vertices = new OriginalIndexer[0];
    }
}

[System.Serializable]
public class OriginalBoneRelationsIndexes
{
    public OriginalIndexer parentSide;
    public OriginalIndexer childrenSide;

    /// <summary>
    /// Both sides are created empty, so a new instance has no null members.
    /// </summary>
    public OriginalBoneRelationsIndexes()
    {

        parentSide = new OriginalIndexer();
        childrenSide = new OriginalIndexer();

    }

}

[System.Serializable]
public class OriginalSeparationVerticesUV
{
    public Vector2[] uvcoordInates;

    public OriginalSeparationVerticesUV()
    {
        uvcoordInates = new Vector2[0];
    }
}

[System.Serializable]
public class OriginalBoneChilds
{
    public int index;
    public Transform[] childs;

    public OriginalBoneChilds()
    {
        // -1 is the unset value both constructors use.
        index = -1;
        childs = new Transform[0];
    }

    public OriginalBoneChilds( int count )
    {
        index = -1;
        // The count slots stay null until filled.
        childs = new Transform[count];
    }

}
