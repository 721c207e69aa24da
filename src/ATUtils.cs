/*
 * Vector3 helpers: formatting a vector as fixed-width text, and rotating a point about a pivot.
 */
using UnityEngine;

namespace AT
{
	public static class ATUtils
	{
		public static string VectorToStr(Vector3 v, int width, int decimals)
		{
			// Width 8 and decimals 2 give "{0,8:f2}", so 1.5 becomes "    1.50", right-aligned.
			var format = "{0," + width + ":f" + decimals + "}";
			return string.Format(format, v.x) + ", " + string.Format(format, v.y) + ", " + string.Format(format, v.z);
		}

		public static Vector3 RotateAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
		{
			return rotation * (point - pivot) + pivot;
		}
	}
}
