/*
 * Runs SplineMove coroutines on a SplineLine host. It checks that positions and rotations are
 * still partway after two 0.02 s frames and reach their targets after three more. It also checks
 * that arrays of unequal lengths leave the transform untouched.
 */
using Spline;
using UnityEngine;
using Xunit;

namespace AT.Tests
{
	public class SplineMoveTests : Scene
	{
		[Fact]
		public void CoroutinesReachTargetsAfterTime()
		{
			var host = Add<SplineLine>("host");
			var parent = new GameObject("parent").transform;
			parent.position = new Vector3(0, 1, 0);
			var a = new GameObject("a").transform;
			a.parent = parent;
			var b = new GameObject("b").transform;
			b.parent = parent;
			Run(1);
			host.StartCoroutine(SplineMove.MovePosition(a, new Vector3(1, 0, 0), 0.1f, true));
			host.StartCoroutine(SplineMove.MovePosition(new[] { b }, new[] { new Vector3(0, 0, 2) }, 0.1f));
			host.StartCoroutine(SplineMove.MoveRotation(a, Vector3.up, 90, 0.1f, MoveType.Sin));
			Run(2);
			Assert.NotEqual(new Vector3(1, 0, 0).ToString(), a.localPosition.ToString());
			Run(3);
			Assert.Equal("(1.00, 0.00, 0.00)", a.localPosition.ToString());
			// b is checked in world space: it reaches (0, 0, 2) even though its parent sits at y
			// 1.
			Assert.Equal("(0.00, 0.00, 2.00)", b.position.ToString());
			Assert.Equal(90f, a.localRotation.eulerAngles.y, 2);
		}

		[Fact]
		public void ArraysOfUnequalLengthsMoveNothing()
		{
			var host = Add<SplineLine>("host");
			var t = new GameObject("t").transform;
			host.StartCoroutine(SplineMove.MovePosition(new[] { t }, new Vector3[0], 0.1f));
			host.StartCoroutine(SplineMove.MoveRotation(new[] { t }, new[] { Vector3.up, Vector3.up }, new[] { 90f }, 0.1f));
			Run(10);
			Assert.Equal("(0.00, 0.00, 0.00)", t.position.ToString());
			Assert.Equal(0f, t.localRotation.eulerAngles.y);
		}
	}
}
