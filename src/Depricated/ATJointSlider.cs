using UnityEngine;

namespace AT
{
	public class ATJointSlider : ATJoint
	{
		[HideInInspector]
		public float zeroAxisDisplayOffset;

		protected override void Apply (float newValue)
		{

		}

		protected override float GetValue ()
		{
			return 0;
		}		
	}
}
