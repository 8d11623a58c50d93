// Stand-in for iTween (the tween component) and iTweenPath (named paths placed in a scene).
// Only iTween.MoveTo along a "path" is done: the tween is an iTween component on the moved object
// whose Update moves it by arc length along the straight segments between the path points.
// Keys of the argument table are read without regard to case ("looptype", "loopType").
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum LoopType { none, loop, pingPong }

	public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInSine, easeOutSine, easeInOutSine }

	private Vector3[] path;
	private float[] lengths;	// arc length from the first point to each point
	private float time;
	private float elapsed;
	private LoopType loopType;
	private EaseType easeType;
	private bool orientToPath;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	// Moves target along args["path"] (Vector3[] or Transform[]) over args["time"] seconds.
	public static void MoveTo(GameObject target, Hashtable args)
	{
		Hashtable a = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
		iTween tween = target.AddComponent<iTween>();
		Transform[] nodes = a["path"] as Transform[];
		if (nodes != null)
		{
			tween.path = new Vector3[nodes.Length];
			for (int i = 0; i < nodes.Length; i++)
				tween.path[i] = nodes[i].position;
		}
		else
			tween.path = (Vector3[])a["path"];
		tween.lengths = new float[tween.path.Length];
		for (int i = 1; i < tween.path.Length; i++)
			tween.lengths[i] = tween.lengths[i - 1] + Vector3.Distance(tween.path[i - 1], tween.path[i]);
		if (a.Contains("time"))
			tween.time = Convert.ToSingle(a["time"]);
		if (a.Contains("looptype"))
			tween.loopType = (LoopType)ToEnum(typeof(LoopType), a["looptype"]);
		if (a.Contains("easetype"))
			tween.easeType = (EaseType)ToEnum(typeof(EaseType), a["easetype"]);
		if (a.Contains("orienttopath"))
			tween.orientToPath = (bool)a["orienttopath"];
	}

	private static object ToEnum(Type type, object value)
	{
		string s = value as string;
		return s != null ? Enum.Parse(type, s, true) : value;
	}

	private void Update()
	{
		elapsed += Time.deltaTime;
		float u = time > 0 ? elapsed / time : 1;
		bool done = false, back = false;
		if (loopType == LoopType.none)
		{
			done = u >= 1;
			u = Mathf.Min(u, 1);
		}
		else if (loopType == LoopType.loop)
		{
			if (u > 1)
				u -= Mathf.Floor(u);
		}
		else
		{
			u = u % 2;
			back = u > 1;
			if (back)
				u = 2 - u;
		}

		Vector3 dir;
		transform.position = PointAt(Ease(u), out dir);
		// Faces along the segment it is on, the way it travels.
		if (orientToPath && dir.sqrMagnitude > 0)
			transform.LookAt(transform.position + (back ? -dir : dir));
		if (done)
			Destroy(this);
	}

	private float Ease(float t)
	{
		switch (easeType)
		{
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return t * (2 - t);
			case EaseType.easeInOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
			case EaseType.easeInSine: return 1 - Mathf.Cos(t * Mathf.PI / 2);
			case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2);
			case EaseType.easeInOutSine: return (1 - Mathf.Cos(t * Mathf.PI)) / 2;
		}
		return t;
	}

	// The point at fraction t of the path's length (t = 0 and t = 1 give the end points exactly)
	// and the direction of the segment it lies on.
	private Vector3 PointAt(float t, out Vector3 dir)
	{
		int last = path.Length - 1;
		float d = Mathf.Clamp01(t) * lengths[last];
		int i = 1;
		while (i < last && lengths[i] < d)
			i++;
		dir = path[i] - path[i - 1];
		if (t <= 0)
			return path[0];
		if (t >= 1)
			return path[last];
		float seg = lengths[i] - lengths[i - 1];
		return seg > 0 ? Vector3.Lerp(path[i - 1], path[i], (d - lengths[i - 1]) / seg) : path[i];
	}
}

public class iTweenPath : MonoBehaviour
{
	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();

	private static readonly List<iTweenPath> paths = new List<iTweenPath>();

	private void OnEnable()
	{
		paths.Add(this);
	}

	private void OnDisable()
	{
		paths.Remove(this);
	}

	// The nodes of the enabled path with that name, or null when there is none.
	public static Vector3[] GetPath(string requestedName)
	{
		foreach (iTweenPath p in paths)
			if (p.pathName == requestedName)
				return p.nodes.ToArray();
		return null;
	}
}
