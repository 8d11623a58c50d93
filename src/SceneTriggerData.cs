using UnityEngine;

/// <summary>
/// Data-only component; PointList values follow the scale rule given below.
/// </summary>
public class SceneTriggerData : MonoBehaviour
{
	public int			ID = 0;
	public string		SceneName;
	
	/// <summary>
	/// 数据添加比率必须为(10000.00 / 255f)
	/// </summary>
	public Vector4[]	PointList;
}
