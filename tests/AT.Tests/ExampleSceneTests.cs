/*
 * Calls the example scene's private static Command twice by reflection, passing each returned key
 * array into the next call, and checks that releasing the collected keys leaves neither W nor A
 * held.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace AT.Tests
{
	// the example scene's own typed lines, as its frame loop takes them
	public class ExampleSceneTests
	{
		[Fact]
		public void KeysOfTwoLinesBeforeAFrameAreAllReleasedAfterIt()
		{
			var command = Type.GetType("AT.Program, Scene").GetMethod("Command", BindingFlags.NonPublic | BindingFlags.Static);
			var keys = new KeyCode[0];
			keys = (KeyCode[]) command.Invoke(null, new object[] { new[] { "key", "W" }, keys });
			keys = (KeyCode[]) command.Invoke(null, new object[] { new[] { "key", "A" }, keys });
			foreach (var k in keys) Input.Release(k);
			var held = Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.A);
			Input.Release(KeyCode.W);
			Assert.False(held);
		}
	}
}
