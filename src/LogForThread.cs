using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

/// <summary>
/// Debug may only be called on the main thread, so worker threads queue their messages here under
/// a lock and this component's Update writes them out.
/// </summary>
public class LogForThread : MonoBehaviour
{
	private static readonly object _lock = new object();
	private static Queue<KeyValuePair<bool, string>> _messages = new Queue<KeyValuePair<bool, string>>();

	private static void Add(bool isError, string message)
	{
		lock (_lock)
			_messages.Enqueue(new KeyValuePair<bool, string>(isError, message));
	}

	public static void Log(string message)
	{
		Add(false, message);
	}

	public static void LogError(string message)
	{
		Add(true, message);
	}

	public static void DebugLogException(Exception ex)
	{
		Add(true, ex.ToString());
	}

	public static void DebugLogException(string message, string stackTrace)
	{
		Add(true, message + "\r\n" + stackTrace);
	}

	public static void DebugLogWebException(WebException ex)
	{
		Add(true, "WebException Status = " + ex.Status + "\r\n" + ex);
	}

	void Update()
	{
		KeyValuePair<bool, string>[] messages;
		lock (_lock)
		{
			messages = _messages.ToArray();
			_messages.Clear();
		}

		foreach (var message in messages)
		{
			if (message.Key)
				Debug.LogError(message.Value);
			else
				Debug.Log(message.Value);
		}
	}
}
