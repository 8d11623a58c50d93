// Stands in for Unity's math helper Mathf (float versions of System.Math).
namespace UnityEngine
{
	public partial struct Mathf
	{
		public const float PI = (float)System.Math.PI;
		public const float Deg2Rad = PI / 180f;

		public static float Sqrt (float f) { return (float)System.Math.Sqrt (f); }
		public static float Sin (float f) { return (float)System.Math.Sin (f); }
		public static float Cos (float f) { return (float)System.Math.Cos (f); }
		public static float Abs (float f) { return System.Math.Abs (f); }
		public static float Floor (float f) { return (float)System.Math.Floor (f); }
		public static float Min (float a, float b) { return a < b ? a : b; }
		public static float Clamp (float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static int Clamp (int value, int min, int max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01 (float value) { return Clamp (value, 0, 1); }
	}
}
