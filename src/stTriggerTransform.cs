using UnityEngine;

/// <summary>
/// One entry of SceneTriggerTransform: a trigger's position, rotation and scale.
/// </summary>
[System.Serializable]
public struct stTriggerTransform
{
	public Vector3 position;
	public Quaternion rotation;
	public Vector3 scale;
}
