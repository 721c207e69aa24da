/*
 * Checks hinge, slider and dependent joints by setting ValueTarget and stepping 0.02 s frames. The
 * hinge clamps its target to 10 and its value approaches it over frames. The slider offsets
 * localPosition along its axis. Dependents turn by scaler times the value or the target.
 */
using UnityEngine;
using Xunit;

namespace AT.Tests
{
	public class JointTests : Scene
	{
		[Fact]
		public void HingeClampsTargetLimitsVelocityAndRotatesAboutAxis()
		{
			var j = Add<ATJointHinge>("hinge", h => h.axis = Vector3.up);
			j.ValueTarget = 50;
			Run(2);
			Assert.Equal(10f, j.ValueTarget);
			Assert.Equal(180 * 0.02f, j.Value, 3);
			Run(5);
			Assert.Equal(10f, j.Value, 3);
			Assert.Equal(10f, j.transform.localRotation.eulerAngles.y, 2);
		}

		[Fact]
		public void SliderMovesAlongAxisByValue()
		{
			var j = Add<ATJointSlider>("slider", s => s.axis = Vector3.right);
			j.transform.localPosition = new Vector3(1, 2, 3);
			j.ValueTarget = 5;
			Run(5);
			Assert.Equal(5f, j.Value, 3);
			Assert.Equal("(6.00, 2.00, 3.00)", j.transform.localPosition.ToString());
			j.ValueTarget = -2;
			Run(5);
			Assert.Equal(-2f, j.Value, 3);
			Assert.Equal("(-1.00, 2.00, 3.00)", j.transform.localPosition.ToString());
		}

		[Fact]
		public void DependentTurnsByScalerTimesValueOrTarget()
		{
			var go = new GameObject("joint");
			// The object stays inactive while components and dependents are attached, so they are
			// set before it wakes, as Add does.
			go.SetActive(false);
			var j = go.AddComponent<ATJointHinge>();
			var child = new GameObject("child").transform;
			child.parent = go.transform;
			var d = go.AddComponent<ATJointDependents>();
			d.dependents = new[] { new ATJointDependents.ATDependent { transform = child, axis = Vector3.forward, scaler = 2 } };
			d.targetValueReference = true;
			go.SetActive(true);
			j.ValueTarget = 5;
			Run(1);
			Assert.Equal(10f, child.localRotation.eulerAngles.z, 2);
			d.targetValueReference = false;
			j.ValueTarget = 1;
			Run(2);
			// With targetValueReference off, the child follows the joint's current value rather
			// than its target.
			Assert.Equal(2f * j.Value, child.localRotation.eulerAngles.z, 2);
			Assert.Equal(1f, j.Value, 3);
		}
	}
}
