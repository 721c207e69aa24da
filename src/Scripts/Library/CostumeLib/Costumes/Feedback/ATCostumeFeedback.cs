/*
 * Feedback components that write into the outgoing frame: Active writes an on/off state, and Apply
 * turns value into a bounded raw number written through raw.WriteValue. The motor variant writes
 * its control code and, on each Apply, also its posMin and posMax fields as configured.
 */
using System;
using UnityEngine;

namespace AT
{
    public abstract class ATCostumeFeedback : MonoBehaviour
    {
        public float KP = 1;
        public bool useFeedback;
        [Range(0, 1)] public float width;
        public bool absValue;
        public float value;
        [Header("Value settings")]
        public ATPackedData raw = new ATPackedData();
        public float rawValueOffset;
        public float rawValueMin;
        public float rawValueMax;


        public abstract void Active(bool value, ref byte[] buffer);
        public virtual void Apply(ref byte[] buffer)
        {
            // For example, width 0.5 and value -4 with absValue, KP 2 and offset 100 give 104,
            // which is then clamped to [rawValueMin, rawValueMax]; width 0 yields just the offset.
            var val = width * ((absValue ? Mathf.Abs(value) : value) * KP) + rawValueOffset;
            if (val < rawValueMin) val = rawValueMin;
            else if (val > rawValueMax) val = rawValueMax;
            raw.Value = val;
            raw.WriteValue(ref buffer);
        }

    }
    [AddComponentMenu("AT/Costume/Feedback/Motor")]
    public class ATCostumeFeedbackMotor : ATCostumeFeedback
    {
        [Header("Controller settings")]
        public ATPackedData control = new ATPackedData();
        public int controlOnValue;
        public int controlOffValue;

        [Header("Controller limits settings")]
        public ATPackedData posMin = new ATPackedData();
        public ATPackedData posMax = new ATPackedData();

        public override void Active(bool value, ref byte[] buffer)
        {
            control.Value = value ? controlOnValue : controlOffValue;
            control.WriteValue(ref buffer);
        }
        public override void Apply(ref byte[] buffer)
        {
            base.Apply(ref buffer);
            posMin.WriteValue(ref buffer);
            posMax.WriteValue(ref buffer);
        }
    }
}
