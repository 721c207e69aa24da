/*
 * First-order low-pass filter for float, double, Vector2, Vector3 and float[] values. The
 * constructor picks a blend function for T and stores it in the static Calc, shared by every
 * filter of that T; any other T throws NotSupportedException. Solve moves the previous output
 * toward the new value when active and passes the value through otherwise.
 */
using System;
using UnityEngine;

namespace AT
{
	[System.Serializable]
	public class LPF<T>
	{
		public bool Active
		{
			get
			{
				return _active;
			}
			set
			{
				_active = value;
			}
		}

		public T Value
		{
			get
			{
				return _lastValue;
			}
		}
		
		[Tooltip("Частота среза фильтра [Гц].")]
		[Range(1, 1000)]
		[SerializeField] private float _frequency = 100;
		public float Frequency
		{
			get
			{
				return _frequency;
			}
			set
			{
				// Only this setter enforces the limit; the Range attribute applies to the
				// inspector.
				if (value < 1)
				{
					throw new ArgumentOutOfRangeException
					(
						"Frequency", 
						"Argument must be >= 1."
					);
				}
				_frequency = value;
			}
		}

		[SerializeField] private bool _active = false;
		private T _lastValue;

		private static Func<float, T, T, T> Calc;
		/// <summary>
		/// The cast through object lets a delegate built for T1 be stored as one for T. It succeeds
		/// because T1 equals T in each branch.
		/// </summary>
		private static Func<float, T, T, T> ForceCast<T1>(Func<float, T1, T1, T1> f) => (Func<float, T, T, T>) (object) f;

		public LPF()
		{
			var type = typeof(T);

			if (type == typeof(float))
			{
				Calc = ForceCast<float>
				(
					(delta, lastValue, newValue) =>
					{ 
						return (1 - delta) * lastValue + delta * newValue;
					}
				);
				return;
			}

			if (type == typeof(double))
			{
				Calc = ForceCast<double>
				(
					(delta, lastValue, newValue) =>
					{ 
						return (1 - delta) * lastValue + delta * newValue;
					}
				);
				return;
			}

			if (type == typeof(Vector3))
			{
				Calc = ForceCast<Vector3>
				(
					(delta, lastValue, newValue) =>
					{ 
						return (1 - delta) * lastValue + delta * newValue;
					}
				);
				return;
			}

			if (type == typeof(Vector2))
			{
				Calc = ForceCast<Vector2>
				(
					(delta, lastValue, newValue) =>
					{ 
						return (1 - delta) * lastValue + delta * newValue;
					}
				);
				return;
			}

			if (type == typeof(float[]))
			{
				Calc = ForceCast<float[]>
				(
					(delta, lastValue, newValue) =>
					{
						var length = newValue.Length;

						// A missing or resized history counts as zeros, so the first output is
						// delta times the new value.
						if ((lastValue == null) || (lastValue.Length != length))
						{
							lastValue = new float[length];
						}

						var result = new float[length];

						for (var i = 0; i < length; ++i)
						{
							result[i] = (1 - delta) * lastValue[i] + delta * newValue[i];
						}

						return result;
					}
				);
				return;
			}

			throw new NotSupportedException(); 
		}

		public T Solve(float dt, T value)
		{
			if (_active)
			{
				// The weight is f*dt/(1+f*dt). At 100 Hz and dt 0.01 it is 0.5, so moving from 0
				// toward 10 gives 5.
				var delta = _frequency * dt;
				_lastValue = Calc(delta / (1 + delta), _lastValue, value);
			}
			else
			{
				_lastValue = value;
			}

			return _lastValue;
		}
	}
}
