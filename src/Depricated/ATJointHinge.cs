/*
 * Hinge joint that rotates from its rest rotation by axis × value degrees and reports the last
 * applied value as its current value.
 */
using UnityEngine;

namespace AT
{
	[AddComponentMenu("AT/Joints/Hinge")]
	public class ATJointHinge : ATJoint
	{
		[Header("Hinge properties")]
		[Tooltip("Anchor point in the local coordinate system.")][ATReadOnlyOnPlay]
		public Vector3  anchor;

		[HideInInspector]
		public float zeroAxisDisplayOffset;

		float lastNewValue;

		protected override void Apply (float newValue)
		{
			lastNewValue = newValue;
			transform.localRotation =  defaultLocalRotation * Quaternion.Euler(axis*newValue);
		}

		protected override float GetValue ()
		{
			return lastNewValue;
		}
	}
}
