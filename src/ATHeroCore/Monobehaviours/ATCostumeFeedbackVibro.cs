/*
 * Vibration feedback whose Active writes a zero raw value into the buffer, regardless of value.
 */
using UnityEngine;

namespace AT
{
	[AddComponentMenu("AT/Costume/Feedback/Vibro")]
	public class ATCostumeFeedbackVibro : ATCostumeFeedback
	{
		public override void Active(bool value, ref byte[] buffer)
		{
			raw.Value = 0.0f;
			raw.WriteValue(ref buffer);
		}
    }
}
