/*
 * Walks a two-point SplineLine once, over 20 frames. It checks the start, per-point and end events
 * in order, and that the walker ends on the last point.
 */
using System.Collections.Generic;
using Spline;
using UnityEngine;
using Xunit;

namespace AT.Tests
{
	public class SplineTests : Scene
	{
		[Fact]
		public void WalkerOnceReachesLastPointAndRaisesEvents()
		{
			var line = Add<SplineLine>("spline", s => s.Points = new[]
			{
				new SplineLine.SplinePoint { point = new Vector3(1, 0, 0), time = 0.1f },
				new SplineLine.SplinePoint { point = new Vector3(1, 2, 0), time = 0.1f }
			});
			var events = new List<string>();
			var walker = Add<SplineWalker>("walker", w =>
			{
				w.Spline = line;
				w.Mode = SplineWalker.SplineWalkerMode.Once;
				w.DoStart += () => events.Add("start");
				w.DoPoint += p => events.Add("point " + p.point.y);
				w.DoEnd += () => events.Add("end");
			});
			Run(20);
			// Each point raises one DoPoint, carrying y 0 for the first point and y 2 for the
			// second.
			Assert.Equal(new[] { "start", "point 0", "point 2", "end" }, events);
			Assert.Equal("(1.00, 2.00, 0.00)", walker.transform.position.ToString());
		}
	}
}
