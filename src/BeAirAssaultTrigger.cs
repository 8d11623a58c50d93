using UnityEngine;

/// <summary>
/// 执行空袭镜头的触发器
/// </summary>
public class BeAirAssaultTrigger : BaseTrigger
{
	// 暗部执行空袭的摄像机ID
	public int beAssaultCameraID = 0;
}
