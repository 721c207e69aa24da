/*
 * Moves this object's transform along a SplineLine segment by segment, with progress 0..1 inside
 * segment line lasting that point's time in seconds. Update drives a start, move, end state
 * machine and raises DoStart, DoPoint and DoEnd. Mode picks what happens past the last point, and
 * with Step set the walker halts at each point until StepNext is called.
 */
using UnityEngine;
using System.Collections;

namespace Spline
{
	[System.Serializable]
    [AddComponentMenu ("Spline/Walker")]
	public class SplineWalker : MonoBehaviour
	{
		public enum SplineWalkerMode
		{
			Once,
			Loop,
			PingPong
		}

		public enum SplineWalkerState
		{
			start,
			move,
			end
		}

		public delegate void OnStart();
		public delegate void OnPoint(SplineLine.SplinePoint p);
		public delegate void OnEnd();

		public SplineLine Spline;
		public SplineWalkerMode Mode;
		public MoveType Move;
		public bool Step;

		[HideInInspector]
		public SplineWalkerState state;

		float progress;
		int line;
		bool goingForward = true;
		bool waitNext;

		public event OnStart DoStart;
		public event OnPoint DoPoint;
		public event OnEnd DoEnd;

		public void StepNext()
		{
			waitNext = false;
		}
		
		public void Reset()
		{
			StartCoroutine( DoReset() );
		}
		IEnumerator DoReset()
		{
			yield return new WaitForEndOfFrame();

			progress = 0.0f;
			goingForward = false;
			line = 0;
			waitNext = false;
			state = SplineWalkerState.start;
		}

		void Update()
		{
			if ( Spline == null || Spline.Points.Length == 0 )
				return;

			if ( state == SplineWalkerState.start )
			{
				if ( DoStart != null )
					DoStart();
				state = SplineWalkerState.move;
			}

			if ( Step && waitNext )
				return;
			waitNext = false;
			
			float time = Spline.Points[line].time;
			
			if ( goingForward )
			{
				progress += Time.deltaTime/time;
				
				if ( progress > 1.0f )
				{
					waitNext = true;

					if ( state == SplineWalkerState.move )
					{
						if ( DoPoint != null )
							DoPoint( Spline.Points[line] );
					}

					// Once holds at progress 1 and raises DoEnd a single time. Loop carries the
					// overshoot into segment 0. PingPong reflects it, so 1.1 becomes 0.9, and
					// turns back.
					if ( line >= Spline.Points.Length-1 )
					{
						if ( Mode == SplineWalkerMode.Once )
						{
							progress = 1.0f;

							if ( state == SplineWalkerState.move )
							{
								state = SplineWalkerState.end;

								if ( DoEnd != null )
									DoEnd();
							}
						}
						else if ( Mode == SplineWalkerMode.Loop )
						{
							progress -= 1.0f;
							
							line = 0;
						}
						else
						{
							line = Spline.Points.Length-1;
							progress = 2-progress;
							goingForward = false;
						}
					}
					else
					{
						line++;
						progress = 0.0f;
					}
				}
			}
			else
			{
				progress -= Time.deltaTime/time;
				
				if ( progress < 0.0f )
				{
					// Leftover time carries into the previous segment, so -0.1 becomes 0.9. Past
					// segment 0 the walker turns forward from the start.
					progress = 1.0f + progress;
					line--;
					
					if ( line < 0 ) 
					{
						goingForward = true;
						line = 0;
						progress = 0.0f;
					}
				}
			}
			
			transform.position = Spline.GetPoint( line, Move.ToFloat( progress ) );
		}
	}
}
