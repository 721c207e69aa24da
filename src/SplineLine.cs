/*
 * Stores local-space waypoints and returns world positions on the straight segments between them.
 */
using UnityEngine;

namespace Spline
{
	[System.Serializable]
	[AddComponentMenu ("Spline/Line")]
	public class SplineLine : MonoBehaviour
	{
		[System.Serializable]
		public class SplinePoint
		{
			public Vector3 point;
			public float time = 1.0f;
		}
		public SplinePoint[] Points = new SplinePoint[ 0 ];

		/// <summary>
		/// Segment 0 runs from this transform's position to Points[0], and segment n from
		/// Points[n-1] to Points[n], with t clamped to 0..1.
		/// </summary>
		public Vector3 GetPoint(int line, float t)
		{
			Vector3 A = ( line == 0 ? transform.position : transform.TransformPoint( Points[line - 1].point ) );
			Vector3 B = transform.TransformPoint( Points[line].point );

			return A + ( B - A ) * Mathf.Clamp01( t );
		}
	}
}
