/*
 * Holds one trail sample: a position, an up direction and a time.
 */
using UnityEngine;

internal class TronTrailSectionPart
{
	public Vector3 point;
	public Vector3 upDir;
	public float time;
	public TronTrailSectionPart()
	{

	}

	public TronTrailSectionPart( Vector3 p, float t)
	{
		point = p;
		time = t;
	}
}
