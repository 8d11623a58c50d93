/*
 * Plain data holder: bones, bind poses, owner object, material, skinned renderer and root bone.
 */
using UnityEngine;

//全身换装
public class CSkinMeshData : MonoBehaviour 
{
	public Transform[] Bones	;
	public Matrix4x4[] BindPoss ;
	public GameObject SkinMeshOwner ;

	//以下固定不变
	public Material RenderMaterial ;
	public SkinnedMeshRenderer SkinRender ;
	public Transform RootBone;
}
