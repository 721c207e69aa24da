/*
 * Slider joint that shifts its local position along axis by each change in value and reports the
 * last applied value.
 */
using UnityEngine;

namespace AT
{
	public class ATJointSlider : ATJoint
	{
		[HideInInspector]
		public float zeroAxisDisplayOffset;

		float lastNewValue;

		protected override void Apply (float newValue)
		{
			transform.localPosition += axis * (newValue - lastNewValue);
			lastNewValue = newValue;
		}

		protected override float GetValue ()
		{
			return lastNewValue;
		}		
	}
}
