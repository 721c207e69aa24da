/*
 * Checks ATCameraControl on cameras built inactive, given a mode, then activated, so the mode is
 * in place before the component starts. Tests give the camera key or axis input, then check the
 * text that Output returns, the mode, or the transforms of the camera and its parent. Press holds
 * a key for a single Output(1) call and then releases it, and a mode's name in brackets in that
 * text shows which mode is on.
 */
using UnityEngine;
using Xunit;

namespace AT.Tests
{
	public class CameraTests : Scene
	{
		static ATCameraControl Camera(ATCameraControl.Mode mode)
		{
			var go = new GameObject("camera");
			go.SetActive(false);
			go.AddComponent<Camera>();
			var c = go.AddComponent<ATCameraControl>();
			c.mode = mode;
			go.SetActive(true);
			return c;
		}

		static string Press(KeyCode key)
		{
			Input.Hold(key);
			var o = Output(1);
			Input.Release(key);
			return o;
		}

		[Fact]
		public void FunctionKeysSwitchModesAndHideLabels()
		{
			var c = Camera(ATCameraControl.Mode.fly);
			Assert.Contains("[fly]", Output(1));
			Assert.Contains("[editor]", Press(KeyCode.F2));
			Assert.Equal(ATCameraControl.Mode.editor, c.mode);
			Assert.Contains("[firstPerson]", Press(KeyCode.F4));
			Press(KeyCode.F1);
			Assert.True(c.hideGUI);
			// F1 has just set hideGUI, so F3 must switch back to fly while its name stays out of
			// the output.
			Assert.DoesNotContain("[fly]", Press(KeyCode.F3));
			Assert.Equal(ATCameraControl.Mode.fly, c.mode);
		}

		[Fact]
		public void EditorModeMovesContainerWithHeldW()
		{
			var c = Camera(ATCameraControl.Mode.editor);
			Run(1);
			var container = c.transform.parent;
			Input.Hold(KeyCode.W);
			Run(10);
			Input.Release(KeyCode.W);
			Assert.True(container.position.x * container.position.x + container.position.z * container.position.z > 0.001f);
			Assert.Equal(0f, container.position.y, 4);
		}

		[Fact]
		public void FlyModeTurnsWithMouseXOnlyWhenNotHoldingRightMouse()
		{
			var c = Camera(ATCameraControl.Mode.fly);
			Input.SetAxis("Mouse X", 1);
			try
			{
				Run(10);
				var y = c.transform.parent.eulerAngles.y;
				// With holdRightMouse left at its value, a Mouse X of 1 must leave the parent's
				// yaw at 90; only after it is set to false must the yaw grow.
				Assert.Equal(90f, y, 3);
				c.flyMode.holdRightMouse = false;
				Run(10);
				Assert.True(c.transform.parent.eulerAngles.y > y + 1);
			}
			finally { Input.SetAxis("Mouse X", 0); }
		}

		[Fact]
		public void FirstPersonFollowsPerson()
		{
			var person = new GameObject("person");
			person.transform.position = new Vector3(3, 1, 0);
			person.transform.rotation = Quaternion.Euler(0, 30, 0);
			var c = Camera(ATCameraControl.Mode.firstPerson);
			c.firstPersonMode.person = person;
			Run(100);
			// After 100 runs the camera must sit exactly at the person's position and share its 30
			// degree yaw.
			Assert.Equal("(3.00, 1.00, 0.00)", c.transform.position.ToString());
			Assert.Equal(30f, c.transform.eulerAngles.y, 1);
		}
	}
}
