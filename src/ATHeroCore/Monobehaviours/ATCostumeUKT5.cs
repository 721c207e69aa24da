/*
 * UDP device component that turns an IMU quaternion into joint angles. Init stamps addresses 1 to
 * 8 at the start of 16-byte slots in two banks, at offsets 0 and 128. OnData takes w from byte 288
 * and x, y, z from bytes 292 to 303. Only when controlIMU is true does it update IMU, rotated by
 * the bias that Bias records.
 */
using System;
using System.Net.Sockets;
using UnityEngine;

namespace AT
{
	[AddComponentMenu("AT/Costume/Devices/UKT5")]
	public class ATCostumeUKT5 : ATCostumeUDP
	{
		[ATReadOnly]
		public Quaternion IMU = Quaternion.identity;

		[Header("IMU")]
		public bool controlIMU = false;

		private Quaternion rawIMU = Quaternion.identity;
		private Quaternion defRotation = Quaternion.identity;
	
		protected override int GetBufLengthRX() => 310;
		protected override int GetBufLengthTX() => 310;

		protected override string ExtractId(byte[] buffer) => id;

		protected override void Init()
		{
			base.Init();
			for (int i = 0; i < 8; ++i)
			{
				var address = (byte) (i + 1);
				bufTX[16 * i + 0x000] = address;
				bufTX[16 * i + 128]   = address;
			}
		}

		protected override void OnData(byte[] buffer)
		{
			base.OnData(buffer);
			rawIMU = new Quaternion
			(
				BitConverter.ToSingle(buffer, 292),	//x
				BitConverter.ToSingle(buffer, 296),	//y
				BitConverter.ToSingle(buffer, 300),	//z
				BitConverter.ToSingle(buffer, 288)	//w
			);

			if (controlIMU)
			{
				// The bias is the inverse of the raw reading at the moment Bias was called, which
				// makes that pose identity.
				IMU = defRotation * rawIMU;
			}
			
			foreach (var joint in joints)
			{
				if (joint == null)
				{
					continue;
				}

				switch (joint.raw.index)
				{
					case -10:
					{
						var raw = IMU.eulerAngles.x;
						// Readings above 180 wrap down: 270 becomes -90.
						joint.raw.Value = raw > 180 ? raw - 360 : raw;
					}
					break;

					case -11:
					{
						var raw = IMU.eulerAngles.y;
						joint.raw.Value = raw > 180 ? raw - 360 : raw;
					}
					break;

					case -12:
					{
						var raw = IMU.eulerAngles.z;
						joint.raw.Value = raw > 180 ? raw - 360 : raw;
					}
					break;

					default:
					{
						// Any index other than -10, -11 or -12 leaves the joint untouched.
						continue;	
					}

				}

				joint.raw.ReadValue(buffer);
				// Example: raw 30, offset -10 and scaler 2 give 40.
				joint.Value = (joint.raw.Value + joint.rawValueOffset) * joint.valueScaler;

				if (joint.joint != null)
				{
					joint.joint.ValueTarget = joint.Value;
				}
			}
		}

		public void Bias()
		{
			this.defRotation = Quaternion.Inverse(rawIMU);
		}
	}
}
