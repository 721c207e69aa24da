/*
 * Coroutines that move or rotate one transform, or parallel arrays of transforms, over a set time.
 * They advance a shared 0..1 progress each frame and shape it through the MoveType easing
 * extension before interpolating.
 */
using UnityEngine;
using System.Collections;

namespace Spline
{
	public static class MoveTypeExtensions
	{
		/// <summary>
		/// This is a scaled logistic curve. A0 equals the logistic term at Phi = 0, so subtracting
		/// it makes the result start at 0. It returns 0 when the denominator is NaN, as with a NaN
		/// Phi.
		/// </summary>
		static float  sigma(float Phi, float Ampl, float P1, float P2)
		{
			float delimeter = 1.0f + Mathf.Exp( -2.0f * (Phi - P2) * P1 );

			if ( Mathf.Abs( delimeter ) < 0.000001f || float.IsNaN( delimeter ) )
				return 0.0f;
			else
			{
				float A0 = 1.0f / (1.0f + Mathf.Exp( 2.0f * P1 * P2 ));
				return Ampl * ( ( 1.0f / delimeter ) - A0 ) * ( 1.0f + Mathf.Exp( Mathf.Sqrt( A0 ) - P1 ) + A0 );
			}
		}

		/// <summary>
		/// Maps linear progress to an eased value; MoveType values without a case, such as Line,
		/// pass through unchanged. Sin rises fast then slows, Cos rises slowly then fast, and both
		/// give 0 at 0 and 1 at 1.
		/// </summary>
		public static float ToFloat(this MoveType mt, float value)
		{
			float t = value;

			switch(mt)
			{
			case MoveType.Sin: t = Mathf.Sin( 0.5f * Mathf.PI * value ); break;
			case MoveType.Cos: t = Mathf.Abs( Mathf.Cos( 0.5f * Mathf.PI * value ) - 1.0f ); break;
			case MoveType.Sigm: t = sigma( value, 1f, 4f, 0.5f ); break;
            }

			return t;
		}
	}
	
	public class SplineMove
	{
		/// <summary>
		/// A null transform or a non-positive time ends the coroutine at once with no movement.
		/// With rel set, start and target are both in local space.
		/// </summary>
		public static IEnumerator MovePosition(Transform t, Vector3 targetPosition, float time, bool rel = false, MoveType mt = MoveType.Line)
		{
			if ( t && time > 0.0f )
			{
				Vector3 startPosition = rel ? t.localPosition : t.position;
				
				float progress = 0.0f;
				while ( progress < 1.0f )
				{
					// Clamping makes the last frame land exactly on ToFloat(1). For example, time
					// 2 with 0.5 s frames gives 0.25, 0.5, 0.75, 1, and then the loop ends.
					progress += Time.deltaTime/time;
					progress = Mathf.Clamp01( progress );

					Vector3 pos = startPosition + (targetPosition - startPosition) * mt.ToFloat( progress );
					if ( rel )
						t.localPosition = pos;
					else
						t.position = pos;

					yield return null;
				}
			}
		}
		public static IEnumerator MovePosition(Transform[] t, Vector3[] targetPosition, float time, bool rel = false, MoveType mt = MoveType.Line)
		{
			if ( time > 0.0f && t != null && targetPosition != null && t.Length > 0 && t.Length == targetPosition.Length )
			{
				// All start values are read before anything moves, so one null entry cancels the
				// whole group and no transform is touched.
				bool validArray = true;
				Vector3[] startPosition = new Vector3[t.Length];
				for(int i = 0; i < startPosition.Length; i++)
				{
					if ( t[i] )
						startPosition[i] = rel ? t[i].localPosition : t[i].position;
					else
					{
						validArray = false;
						break;
					}
				}

				if ( validArray )
				{
					float progress = 0.0f;
					while ( progress < 1.0f )
					{
						progress += Time.deltaTime/time;
						progress = Mathf.Clamp01( progress );

						for(int i = 0; i < startPosition.Length; i++)
						{
							Vector3 pos = startPosition[i] + (targetPosition[i] - startPosition[i]) * mt.ToFloat( progress );
							if ( rel )
								t[i].localPosition = pos;
							else
								t[i].position = pos;
						}

						yield return null;
					}
				}
			}
		}
		public static IEnumerator MoveRotation(Transform t, Vector3 axis, float targetAngle, float time, MoveType mt = MoveType.Line)
		{
			if ( t && time > 0.0f )
			{
				Quaternion startRot = t.localRotation;

				// Сброс оси
				Vector3 v = startRot.eulerAngles;
				// Clears the Euler components selected by the axis, then adds axis times angle.
				// For example, start (10, 30, 0), axis (0, 1, 0) and angle 90 give end (10, 90,
				// 0).
				v.Scale( new Vector3( Mathf.Abs( axis.x ), Mathf.Abs( axis.y ), Mathf.Abs( axis.z ) ) );
				Quaternion endRot = Quaternion.Euler( startRot.eulerAngles - v + axis * targetAngle );

				float progress = 0.0f;
				while ( progress < 1.0f )
				{
					progress += Time.deltaTime/time;
					progress = Mathf.Clamp01( progress );

					t.localRotation = Quaternion.Lerp( startRot, endRot, mt.ToFloat( progress ) );

					yield return null;
				}
			}
		}
		public static IEnumerator MoveRotation(Transform[] t, Vector3[] axes, float[] targetAngles, float time, MoveType mt = MoveType.Line)
		{
			// The arrays must be non-null, non-empty and equal in length, or nothing happens. Each
			// transform gets its own end rotation, but all share one eased progress.
			if ( time > 0.0f && t != null && axes != null && targetAngles != null && t.Length > 0 && t.Length == axes.Length && t.Length == targetAngles.Length )
			{
				bool validArray = true;
				Quaternion[] startRot = new Quaternion[t.Length];
				Quaternion[] endRot = new Quaternion[t.Length];
				for(int i = 0; i < startRot.Length; i++)
				{
					if ( t[i] )
					{
						startRot[i] = t[i].localRotation;

						// Сброс оси
						Vector3 v = startRot[i].eulerAngles;
						v.Scale( new Vector3( Mathf.Abs( axes[i].x ), Mathf.Abs( axes[i].y ), Mathf.Abs( axes[i].z ) ) );
						endRot[i] = Quaternion.Euler( startRot[i].eulerAngles - v + axes[i] * targetAngles[i] );
					}
					else
					{
						validArray = false;
						break;
					}
				}

				if ( validArray )
				{
					float progress = 0.0f;
					while ( progress < 1.0f )
					{
						progress += Time.deltaTime/time;
						progress = Mathf.Clamp01( progress );

						for(int i = 0; i < startRot.Length; i++)
							t[i].localRotation = Quaternion.Lerp( startRot[i], endRot[i], mt.ToFloat( progress ) );

						yield return null;
					}
				}
			}
		}
	}
}
