/*
 * Serializable camera path description: a position, interpolation and loop settings, a linked path
 * name, and arrays of control points and per-point settings for field of view, speed, delay, tilt,
 * events and orientation, plus animation settings. Every point type derives from PathPointInfo,
 * which places a point along the path by percentage and by indices into the control points. Other
 * objects are referred to by name strings such as LinkedPath, Target, LookAt and AnimationObject
 * rather than by references. These classes hold data only; nothing here reads or checks it.
 */
using UnityEngine;

public class CameraPathHolder : ScriptableObject
{
	public Vector3					Position;
	public int						Interpolation;
	public string					LinkedPath;
	public bool						Looped;

	public ControlPointInfo[]		ControlPointInfos;
	public FovPointInfo[]			FOVPointInfos;
	public SpeedPointInfo[]			SpeedPointInfos;
	public DelayPointInfo[]			DelayPointInfos;
	public TiltPointInfo[]			TiltPointInfos;
	public EventPointInfo[]			EventPointInfos;
	public OrientationPointInfo[]	OrientationPointInfos;
	public PathAnimationInfo		AnimatorInfo;
}

#region PathPointInfo
[System.Serializable]
public class PathPointInfo
{
	public int		PositionModes;
	public string	CustomName;
	public float	Percent;
	public float	AnimationPercentage;
	public int		Point;
	public int		Index;
	public int		CpointA;
	public int		CpointB;
	public float	CurvePercentage;
	public Vector3	WorldPosition;
	public bool		LockPoint;
}

[System.Serializable]
public class FovPointInfo : PathPointInfo
{
	public float	FOV;
}

[System.Serializable]
public class SpeedPointInfo : PathPointInfo
{
	public float	Speed;
}

[System.Serializable]
public class DelayPointInfo : PathPointInfo
{
	public float			Time;
	public float			introStartEasePercentage;
	public AnimationCurve	introCurve;
	public float			outroEndEasePercentage;
	public AnimationCurve	outroCurve;
}

[System.Serializable]
public class TiltPointInfo : PathPointInfo
{
	public float	Tilt;
}

[System.Serializable]
public class EventPointInfo : PathPointInfo
{
	public int		Type;
	public string	EventName;
	public string	Target;
	public string	MethodName;
	public string	MethodArgument;
	/// <summary>
	/// ArgumentType is an int kept beside MethodArgument, which is always held as a string.
	/// </summary>
	public int		ArgumentType;
}

[System.Serializable]
public class OrientationPointInfo : PathPointInfo
{
	public Quaternion	Rotation;
	public string		LookAt;
}
#endregion

#region ControlPointInfo
[System.Serializable]
public class ControlPointInfo
{
	public string	CustomName;
	public int		Index;
	public float	Percentage;
	public float	NormalisedPercentage;
	public Vector3	Position;

	public bool		SplitControlPoints;
	public Vector3	ForwardControlPoint;
	public Vector3	BackwardControlPoint;
}
#endregion

#region PathAnimationInfo
[System.Serializable]
public class PathAnimationInfo
{
	public string	AnimationObject;
	public string	OrientationTarget;
	public bool		AnimateSceneObjectInEditor;
	public bool		PlayOnStart;
	public int		AnimationMode;
	public int		OrientationMode;
	public bool		Normalised;
	public float	PathSpeed;
}
#endregion
