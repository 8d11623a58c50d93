// Stand-in for Unity's player loop, coroutines and Time. The host runs one frame with
// Engine.RunFrame(deltaTime): Start for new scripts, Update, coroutines, LateUpdate, as Unity orders them.
// Engine.Reset() clears the scene and the clock (for a host or test that starts over).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		/// <summary>
		/// Runs every script on active objects frame by frame, finding message methods by name
		/// through cached reflection and stepping each coroutine at most once a frame, after
		/// Update, by what it last yielded.
		/// </summary>
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static void RunFrame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;
			List<MonoBehaviour> scripts = Live().ToList();
			foreach (MonoBehaviour mb in scripts)
				if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed)
				{
					mb.started = true;
					if (Call(mb, "Start", null) is IEnumerator routine) StartCoroutine(mb, routine, "Start");
				}
			foreach (MonoBehaviour mb in scripts)
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "Update", null);
			foreach (MonoBehaviour mb in scripts)
				foreach (Coroutine co in mb.coroutines.ToArray())
					if (!co.done && co.lastFrame != Time.frameCount && !mb.destroyed && mb.gameObject.activeInHierarchy && co.Ready()) Step(co);
			foreach (MonoBehaviour mb in scripts)
			{
				mb.coroutines.RemoveAll(co => co.done);
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "LateUpdate", null);
			}
		}

		public static void Reset()
		{
			foreach (GameObject go in GameObject.all.ToArray())
				if (go.transform.parent == null) Object.DestroyImmediate(go);
			GameObject.all.Clear();
			Time.time = Time.deltaTime = 0;
			Time.frameCount = 0;
		}

		internal static IEnumerable<MonoBehaviour> Live()
		{
			return GameObject.all.ToArray().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>().ToArray());
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			var key = (type, name);
			if (!methods.TryGetValue(key, out MethodInfo m))
			{
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
				methods[key] = m;
			}
			return m;
		}

		// Calls a script's message method when it has one, as Unity does: an exception is logged, not thrown.
		internal static object Call(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null) return null;
			try { return m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		internal static void Activate(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.destroyed) return;
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake", null); }
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null);
		}

		internal static void Deactivate(Component c, bool destroying)
		{
			if (!(c is MonoBehaviour mb)) return;
			if (mb.gameObject.activeInHierarchy || !destroying)
			{
				if (mb.enabled && mb.awoken) Call(mb, "OnDisable", null);
				mb.StopAllCoroutines();
			}
			if (destroying && mb.awoken) Call(mb, "OnDestroy", null);
		}

		// Sends Awake/OnEnable or OnDisable through the part of the hierarchy whose activity changed.
		internal static void ActivityChanged(GameObject go, bool active)
		{
			foreach (Component c in go.components.ToArray())
				if (active) Activate(c); else Deactivate(c, false);
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) ActivityChanged(child.gameObject, active);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b is MonoBehaviour mb && mb.awoken) Call(mb, b.enabled ? "OnEnable" : "OnDisable", null);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var co = new Coroutine { routine = routine, methodName = methodName };
			owner.coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.lastFrame = Time.frameCount;
			try
			{
				if (!co.routine.MoveNext()) { co.done = true; return; }
			}
			catch (Exception e) { Debug.LogException(e); co.done = true; return; }
			object y = co.routine.Current;
			co.wait = y;
			if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
		}

		public static void Quit()
		{
			foreach (MonoBehaviour mb in Live().ToList()) Call(mb, "OnApplicationQuit", null);
		}
	}

	public static partial class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public partial class YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal string methodName;
		internal volatile bool done;
		internal object wait;
		internal int lastFrame;
		internal float resumeAt;

		internal bool Ready()
		{
			// Only these four waits hold a coroutine back; any other yielded value resumes it on
			// the next frame, whatever Unity would do with it.
			switch (wait)
			{
				case WaitForSeconds _: return Time.time >= resumeAt;
				case WWW www: return www.isDone;
				case AsyncOperation op: return op.isDone;
				case Coroutine c: return c.done;
				default: return true;
			}
		}
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public partial class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Always done, so unlike Unity a yielded base AsyncOperation never waits, and progress is
		/// only 0 or 1.
		/// </summary>
		public virtual bool isDone { get { return true; } }
		public float progress { get { return isDone ? 1f : 0f; } }
	}
}
