/*
 * Drives other transforms from a joint. Start records each dependent's rest rotation. Every frame,
 * Update rotates each one from that rest by axis × scaler × the joint's current or target value,
 * skipping null entries.
 */
using UnityEngine;

namespace AT
{
	[AddComponentMenu("AT/Joints/Dependents")]
	[RequireComponent(typeof(ATJoint))]
	public class ATJointDependents : MonoBehaviour {

		[System.Serializable]
		public class ATDependent
		{
			public Transform transform;
			public Vector3 axis;
			public float scaler;

			[HideInInspector]
			public Quaternion defaultLocalRotation= Quaternion.identity;
		}

		public ATDependent[] dependents = new ATDependent[0];

		public bool targetValueReference = false;

		ATJoint _joint;

		// Use this for initialization
		void Start () {
			_joint = GetComponent<ATJoint>();

			foreach(var d in dependents)
			{
				if (d == null) { continue; }

				d.defaultLocalRotation = d.transform.localRotation;
			}
		}
	
		// Update is called once per frame
		void Update () {
			foreach(var d in dependents)
			{
				if (d == null) { continue; }

				// Example: axis (0,1,0), scaler 0.5 and joint value 40 give 20 degrees about local
				// Y.
				d.transform.localRotation = d.defaultLocalRotation * Quaternion.Euler(d.axis * d.scaler * (targetValueReference ? _joint.ValueTarget : _joint.Value) ); 
			}
		}
	}
}
