using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 执行空袭镜头得触发器
/// </summary>
public class AirAssaultTrigger : BaseTrigger
{
	// 暗部得摄像机ID
	public int assaultCameraID = 0;

	/// <summary>
	/// 执行空袭得列表
	/// </summary>
	public readonly List<Transform> assaultList = new List<Transform> ();

	/// <summary>
	/// How many colliders of each listed root are inside, so a root leaves the list with its last one.
	/// </summary>
	private readonly Dictionary<Transform, int> insideCount = new Dictionary<Transform, int> ();

	void Start ()
	{
		// Only child BeAirAssaultTriggers active at Start are hooked up; ones added or activated
		// later never report to this list.
		BeAirAssaultTrigger[] triggers = this.GetComponentsInChildren<BeAirAssaultTrigger> ();
		for (int i = triggers.Length - 1; i >= 0; i--) {
			BeAirAssaultTrigger trigger = triggers[i];
			trigger.onTriggerEnter += OnBeAirAssaultEnter;
			trigger.onTriggerExit += OnBeAirAssaultExit;
		}
	}

	#region
	/// <summary>
	/// Raises the be air assault enter event.
	/// </summary>
	/// <param name="target">Target.</param>
	void OnBeAirAssaultEnter (GameObject target)
	{
		int inside;
		// 存在，则不用添加
		if (assaultList.Contains (target.transform.root)) {
			// Entries are root transforms, so several colliders under one root make only one
			// entry; each of them is counted.
			insideCount.TryGetValue (target.transform.root, out inside);
			insideCount[target.transform.root] = inside + 1;
			return;
		}
		insideCount[target.transform.root] = 1;
		// 添加之
		assaultList.Add (target.transform.root);
	}

	/// <summary>
	/// Raises the be air assault exit event.
	/// </summary>
	/// <param name="target">Target.</param>
	void OnBeAirAssaultExit (GameObject target)
	{
		if (!assaultList.Contains (target.transform.root)) {
			return;
		}
		int inside;
		// The root stays while another of its colliders is still inside.
		if (insideCount.TryGetValue (target.transform.root, out inside) && inside > 1) {
			insideCount[target.transform.root] = inside - 1;
			return;
		}
		insideCount.Remove (target.transform.root);
		// 如果存在移除它
		assaultList.Remove (target.transform.root);
	}
	#endregion
}
