/*
 * Sends this object along a named iTween path from Start: it is placed on the first point facing
 * the second, then moved with the set time, looping and easing.
 */
using UnityEngine;

public class CreateITween : MonoBehaviour {

	public iTweenPath m_path;

	public string m_pathName = string.Empty;

	public float m_time = 0.0f;

	public iTween.LoopType m_loopType = iTween.LoopType.loop;

	public iTween.EaseType m_easeType = iTween.EaseType.linear;

	private Vector3[] m_pathVectors;

	#region MonoBehaviour functions.

	private void Start()
	{
		// The assigned iTweenPath's name wins; m_pathName is tried only if that lookup yields
		// null, and with neither the component disables itself.
		m_pathVectors = m_path != null ? iTweenPath.GetPath (m_path.pathName) : null;

		if( m_pathVectors == null )
		{
			m_pathVectors = iTweenPath.GetPath( m_pathName );
		}

		if( m_pathVectors == null )
		{
			this.enabled = false;
			return;
		}

		transform.position = m_pathVectors [0];

		// This uses the second point, so the path is expected to hold at least two points.
		transform.LookAt (m_pathVectors [1]);

		iTween.MoveTo( this.gameObject, iTween.Hash(
			"path", m_pathVectors,
			"time", m_time, 
			"orienttopath", true, 
			"loopType", m_loopType, 
			"easetype", m_easeType));
	}

	#endregion

	#region private methods.

	private  void onCompleted( params object[] args )
	{

	}

	#endregion
}
