using UnityEngine;

/// <summary>
/// Data-only component; every field is hidden from the Inspector, so values must be set by code or
/// a custom editor.
/// </summary>
public class AutoCameraTrigger : MonoBehaviour
{
	#region New Data
	[HideInInspector]
	public string		TriggerName;					// 触发名字
	[HideInInspector]
	public byte			MoveType;						// 0: 只做 Y 轴旋转

	[HideInInspector]
	public float		StartRotateY;					// 开始旋转角度
	[HideInInspector]
	public float		EndRotateY;						// 结束旋转角度

	[HideInInspector]
	public float		StartDistance;					// 开始 Distance 角度
	[HideInInspector]
	public float		EndDistance;					// 结束 Distance 角度

	[HideInInspector]
	public float		StartRotateX;					// 最开始 X 轴方向旋转
	[HideInInspector]
	public float		EndRotateX;						// 最后 X 轴方向旋转

	[HideInInspector]
	public float		StartOffsetY;					// 开始 Y 轴偏移
	[HideInInspector]
	public float		EndOffsetY;						// 结束 Y 轴偏移

	[HideInInspector]
	public AnimationCurve	Curve;						// 移动曲线

	[HideInInspector]
	public float			DelayTime;					// 进入停留时间

	[HideInInspector]
	public float			LastTime;					// 过渡时间

	[HideInInspector]
	public int ParticleID;								//粒子ID（手动配置处理用 暂无代码）
	#endregion
}
