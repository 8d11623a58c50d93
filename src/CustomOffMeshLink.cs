/*
 * In edit mode, copies the names of the required OffMeshLink's start and end transforms into
 * string fields whenever gizmos are drawn, storing an empty string for an unset end.
 */
using UnityEngine;

[RequireComponent (typeof(OffMeshLink))]
public class CustomOffMeshLink : MonoBehaviour
{
	public string		startName;		// 使用代理 取名字 拷贝
	public string		endName;		// 使用代理 取名字 拷贝

	private OffMeshLink	offMeshLink;

	#region editor only
	private void OnDrawGizmos ()
	{
		GetTransName ();
	}

	private void GetTransName ()
	{
		if (!Application.isPlaying) {
			if (null == offMeshLink) {
				offMeshLink = GetComponent<OffMeshLink> ();
			}			
			startName = (null == offMeshLink.startTransform) ? string.Empty : offMeshLink.startTransform.name;
			endName = (null == offMeshLink.endTransform) ? string.Empty : offMeshLink.endTransform.name;
		}
	}

	#endregion
}
