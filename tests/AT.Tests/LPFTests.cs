/*
 * Tests the LPF pass-through and smoothing, its frequency and type checks, and the end points of
 * each MoveType curve.
 */
using System;
using Spline;
using UnityEngine;
using Xunit;

namespace AT.Tests
{
	public class LPFTests
	{
		[Fact]
		public void InactivePassesValuesActiveSmoothsTowardInput()
		{
			var f = new LPF<float>();
			Assert.Equal(5f, f.Solve(0.01f, 5f));
			f.Active = true;
			f.Frequency = 100;
			// With Frequency 100 and dt 0.01, each call moves halfway from the last output to the
			// input: 5 to 7.5, then 7.5 to 8.75.
			Assert.Equal(7.5f, f.Solve(0.01f, 10f), 4);
			Assert.Equal(8.75f, f.Solve(0.01f, 10f), 4);
		}

		[Fact]
		public void LowFrequencyAndUnsupportedTypeThrow()
		{
			Assert.Throws<ArgumentOutOfRangeException>(() => new LPF<float>().Frequency = 0.5f);
			Assert.Throws<NotSupportedException>(() => new LPF<int>());
		}

		[Theory]
		[InlineData(MoveType.Line)]
		[InlineData(MoveType.Sin)]
		[InlineData(MoveType.Cos)]
		[InlineData(MoveType.Sigm)]
		public void MoveTypeRunsFromZeroToOne(MoveType mt)
		{
			Assert.Equal(0f, mt.ToFloat(0f), 3);
			Assert.Equal(1f, mt.ToFloat(1f), 2);
		}
	}
}
