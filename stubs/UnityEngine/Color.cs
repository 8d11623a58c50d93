// Stands in for Unity's math type Color (float RGBA).
namespace UnityEngine
{
	public partial struct Color
	{
		public float r, g, b, a;
		public Color (float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color black { get { return new Color (0, 0, 0, 1); } }
	}
}
