/*
 * Serialized bone lookup data: index and name arrays plus the index of the root bone.
 */
using UnityEngine;

public class CBoneIndex: MonoBehaviour {

	public int[] boneIndex;
	public string[] boneNames;
	public int rootBoneIndex;
}
