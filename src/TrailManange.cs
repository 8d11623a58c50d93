using UnityEngine;

/// <summary>
/// A trail effect; SetQueue sets the render queue of its material.
/// </summary>
public class TrailManange : MonoBehaviour
{
	public Material Mater;
}
