/*
 * Trigger holding three camera paths for a jump, up, down and drop, with camera ids and a layer
 * id; duration sums the three. Each PathInfo keeps an ordered list of segments, each with its own
 * duration and an end pose stored in the local space of an optional transform, and converts poses
 * to and from world space through that transform, passing them through unchanged when it is null.
 * Lerp walks the segments by elapsed time and blends from the previous segment's end pose, or the
 * caller's pose for the first, to the current one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JumpTrigger : BaseTrigger
{
	public int lookCameraID = 0;// 上升景末摄像机ID
	public int jumpCameraID = 0;// 下降景头摄像机ID
	public int triggerLayerID = 0;//触发器层ID

	public float duration
	{
		get
		{
			// Sums the three path totals; paths of 1.0, 0.5 and 2.0 seconds give 3.5.
			return jumpUpPath.duration + jumpDownPath.duration + jumpDropPath.duration;
		}
	}

	public PathInfo jumpUpPath;				// 上降摄像机运动路径

	public PathInfo jumpDownPath;				// 下降摄像机运动路径

	public PathInfo jumpDropPath;				// 下落摄像机运动路径

	#region 动作路径信息(服务端需要 直接修改此脚本)
	[Serializable]
	public class PathInfo
	{
		[SerializeField]
		public Transform transform;

		[Serializable]
		public class PathData
		{
			public float duration;
			public Vector3 position;
			public Quaternion rotation;
		}

		[SerializeField]
		private List<PathData> m_PathData = new List<PathData> ();

		#region 路径
		public int count
		{
			get
			{
				// A null list counts as empty, which guards duration and Lerp against it.
				return (null != m_PathData) ? m_PathData.Count : 0;
			}
		}

		public float duration
		{
			get
			{
				var duration = 0f;
				if (null != m_PathData) {
					for (int i = 0; i < count; i++) {
						duration += m_PathData[i].duration;
					}
				}
				return duration;
			}
		}

		/// <summary>
		/// 添加路径
		/// </summary>
		/// <param name="duration">时间</param>
		/// <param name="position">位置</param>
		/// <param name="rotation">朝向</param>
		public void Add (float duration, Vector3 position, Quaternion rotation)
		{
			// The list is created on demand so a segment can always be added.
			if (null == m_PathData) {
				m_PathData = new List<PathData> ();
			}

			var pathData = new PathData ();
			pathData.duration = duration;
			pathData.position = position;
			pathData.rotation = rotation;

			m_PathData.Add (pathData);
		}

		/// <summary>
		/// 插入路径
		/// </summary>
		/// <param name="index">位置索引</param>
		/// <param name="duration">时间</param>
		/// <param name="position">位置</param>
		/// <param name="rotation">朝向</param>
		public void Insert (int index, float duration, Vector3 position, Quaternion rotation)
		{
			if (null == m_PathData) {
				m_PathData = new List<PathData> ();
			}

			var pathData = new PathData ();
			pathData.duration = duration;
			pathData.position = position;
			pathData.rotation = rotation;

			m_PathData.Insert (index, pathData);
		}

		/// <summary>
		/// 移除路径
		/// </summary>
		public void Remove (PathData data)
		{
			m_PathData.Remove (data);
		}

		/// <summary>
		/// 移除路径
		/// </summary>
		public void RemoveAt (int index)
		{
			m_PathData.RemoveAt (index);
		}

		/// <summary>
		/// 获取时间
		/// </summary>
		public float GetDuration (int index)
		{
			// Unlike the position and rotation accessors, this indexes with no range check, so an
			// index at or past count throws.
			return m_PathData[index].duration;
		}

		/// <summary>
		/// 设置时间
		/// </summary>
		public void SetDuration (int index, float duration)
		{
			m_PathData[index].duration = duration;
		}

		/// <summary>
		/// 获取本地位置
		/// </summary>
		public Vector3 GetLocalPosition (int index)
		{
			// Indexes at or past count read as Vector3.zero; negative indexes are not caught and
			// throw from the list.
			if (m_PathData.Count <= index) {
				return Vector3.zero;
			} else {
				return m_PathData[index].position;
			}
		}

		/// <summary>
		/// 设置本地位置
		/// </summary>
		public void SetLocalPosition (int index, Vector3 position)
		{
			if (m_PathData.Count <= index) {
				return;
			}
			m_PathData[index].position = position;
		}

		/// <summary>
		/// 获取世界位置
		/// </summary>
		public Vector3 GetWorldPosition (int index)
		{
			if (m_PathData.Count <= index) {
				return Vector3.zero;
			}

			var pathData = m_PathData[index];
			return LocalToWorldPosition (pathData.position);
		}

		/// <summary>
		/// 设置世界位置
		/// </summary>
		public void SetWorldPosition (int index, Vector3 position)
		{
			if (m_PathData.Count <= index) {
				return;
			}

			m_PathData[index].position = WorldToLocalPosition (position);
		}

		/// <summary>
		/// 获取本地朝向
		/// </summary>
		public Quaternion GetLocalRotation (int index)
		{
			if (m_PathData.Count <= index) {
				// Out-of-range reads give default(Quaternion), all zeros, not Quaternion.identity.
				return default(Quaternion);
			}
			return m_PathData[index].rotation;
		}

		/// <summary>
		/// 设置本地朝向
		/// </summary>
		public void SetLocalRotation (int index, Quaternion rotation)
		{
			if (m_PathData.Count <= index) {
				return;
			}
			m_PathData[index].rotation = rotation;
		}

		/// <summary>
		/// 获取世界朝向
		/// </summary>
		public Quaternion GetWorldRotation (int index)
		{
			if (m_PathData.Count <= index) {
				return default(Quaternion);
			}

			var pathData = m_PathData[index];
			return LocalToWorldRotation (pathData.rotation);
		}

		/// <summary>
		/// 设置世界朝向
		/// </summary>
		public void SetWorldRotation (int index, Quaternion rotation)
		{
			if (m_PathData.Count <= index) {
				return;
			}
			m_PathData[index].rotation = WorldToLocalRotation (rotation);
		}

		public void Lerp (float elapsedTime, ref Vector3 position, ref Quaternion rotation)
		{
			// With no segments, position and rotation keep the values passed in.
			if (0 >= count) {
				return;
			}

			for (int i = 0; i < count; i++) {
				// Each segment consumes its duration from elapsedTime; with segments of 1 and 2
				// seconds and elapsedTime 1.5, the first is passed, leaving 0.5, and the second
				// blends with t = 0.5 / 2 = 0.25 from segment 0's end to segment 1's end.
				if (elapsedTime > m_PathData[i].duration) {
					elapsedTime -= m_PathData[i].duration;
				} else {
					var t = Mathf.Clamp01 (elapsedTime / m_PathData[i].duration);
					// The first segment starts from the caller's own position and rotation, so the
					// pose passed in acts as the path start.
					position = Vector3.Lerp ((0 == i) ? position : GetWorldPosition (i - 1), GetWorldPosition (i), t);
					rotation = Quaternion.Lerp ((0 == i) ? rotation : GetWorldRotation (i - 1), GetWorldRotation (i), t);
					return;
				}
			}

			// Past the total duration the pose holds at the last segment's end.
			position = GetWorldPosition (count - 1);
			rotation = GetWorldRotation (count - 1);
		}
		#endregion

		#region 动作路径信息转换
		public Vector3 LocalToWorldPosition (Vector3 position)
		{
			if (null == transform) {
				return position;
			}
			// TransformPoint applies the transform's position, rotation and scale, so stored
			// points follow the transform when it moves.
			return transform.TransformPoint (position);
		}

		public Quaternion LocalToWorldRotation (Quaternion rotation)
		{
			if (null == transform) {
				return rotation;
			}
			// Rotations are converted by carrying the forward and up axes through the transform
			// and rebuilding with LookRotation; TransformDirection ignores scale, so only rotation
			// is applied.
			var forward = transform.TransformDirection (rotation * Vector3.forward);
			var up = transform.TransformDirection (rotation * Vector3.up);
			return Quaternion.LookRotation (forward, up);
		}

		public Vector3 WorldToLocalPosition (Vector3 position)
		{
			if (null == transform) {
				return position;
			}
			return transform.InverseTransformPoint (position);
		}

		public Quaternion WorldToLocalRotation (Quaternion rotation)
		{
			if (null == transform) {
				return rotation;
			}
			var forward = transform.InverseTransformDirection (rotation * Vector3.forward);
			var up = transform.InverseTransformDirection (rotation * Vector3.up);
			return Quaternion.LookRotation (forward, up);
		}
		#endregion
	}
	#endregion
}
