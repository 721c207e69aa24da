/*
 * Base for a single-axis joint that moves toward a target value at a capped rate in each physics
 * step. Subclasses report the current value through GetValue and move the transform through Apply.
 * The limits clamp the target itself, and Value and Velocity expose the reading from the last
 * step.
 */
using UnityEngine;

namespace AT
{
	public abstract class ATJoint : MonoBehaviour
	{
		[Header("Main properties")]
		[Tooltip("Имя узла. Некоторые скрипты, будут игнорировать узел без имени.")]
		public string name;

		[Tooltip("Move axis in the local coordinate system.")]
		public Vector3 axis = Vector3.forward;

		[Header("Limits")]
		public float limitMin = -10.0f;
		public float limitMax = 10.0f;
		public float limitVelocity = 180.0f;
		public bool useLimits = true;
		public bool showLimits = true;

	
		[SerializeField][ATReadOnly]
		float _value;
		public float Value {
			get { return _value; }
		}

		[SerializeField][ATReadOnly]
		float _velocity;
		public float Velocity {
			get { return _velocity; }
		}

		[SerializeField]
		float _valueTarget;
		public float ValueTarget {
			get { return _valueTarget; }
			set { _valueTarget = value; }
		}

		[HideInInspector]
		public Quaternion defaultLocalRotation = Quaternion.identity;

		void Awake()
		{
			defaultLocalRotation = transform.localRotation;
		}

		void FixedUpdate()
		{
			_value = GetValue();

			float newValue = _value;

			if (useLimits)
			{
				// The clamped target is written back, so a later read of ValueTarget shows the
				// limited value.
				if (_valueTarget < limitMin)
				{
					_valueTarget = limitMin;
				}
				else
				if (_valueTarget > limitMax)
				{
					_valueTarget = limitMax;
				}
			}

			// Velocity needed to reach the target in one step, capped at |limitVelocity| per
			// second. With fixedDeltaTime 0.02, value 0, target 10 and a limit of 180, the needed
			// 500 is cut to 180, and the joint moves to 3.6.
			float needVelocity = ((_valueTarget - _value) / Time.fixedDeltaTime);

			if (Mathf.Abs(needVelocity) > Mathf.Abs(limitVelocity))
			{
				needVelocity = limitVelocity * Mathf.Sign(needVelocity);
				newValue = _value + needVelocity * Time.fixedDeltaTime;
			}
			else
			{
				newValue = _valueTarget;
			}

			_velocity = needVelocity;

			Apply(newValue);
		}

		protected abstract float GetValue();

		protected abstract void Apply(float newValue);
	}
}
