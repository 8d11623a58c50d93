using System;
using UnityEngine;

/// <summary>
/// Records the start-up steps (eRecordEnum) in order, each logged with its name and the seconds
/// since Init.
/// </summary>
public static class ActionRecordMgr
{
	private static DateTime _startTime = DateTime.Now;

	public static void Init()
	{
		_startTime = DateTime.Now;
		Record((int)eRecordEnum.OpenApp);
	}

	public static void Record(int step)
	{
		Debug.Log("ActionRecord " + (eRecordEnum)step + " (" + step + ") at " + (DateTime.Now - _startTime).TotalSeconds.ToString("f2") + "s");
	}
}
