/*
 * Sends handmade frames to UDP costumes on loopback ports, one port per test so tests do not share
 * sockets, and checks what the costumes decode. The same tests also check what the costumes put
 * into their own TX frames, read back through joints placed at the TX offsets, and one test reads
 * the private bufTX field by reflection. The Levsha test depends on its own TX frame arriving on
 * its receive port.
 */
using System;
using UnityEngine;
using Xunit;

namespace AT.Tests
{
	public class CostumeUDPTests : Scene
	{
		static void Put(byte[] frame, int index, byte[] bytes) => bytes.CopyTo(frame, index);

		[Theory]
		[InlineData(typeof(ATCostumeUKT3), 10211)]
		[InlineData(typeof(ATCostumeUKT5), 10212)]
		public void FrameGivesJointValuesVoltageAndIMU(Type type, int port)
		{
			var hinge = Add<ATJointHinge>("J1");
			var costume = type == typeof(ATCostumeUKT3) ? Costume<ATCostumeUKT3>((ushort) port) : (ATCostume) Costume<ATCostumeUKT5>((ushort) port);
			var j = Joint(6, DataType._int16, hinge);
			j.rawValueOffset = 100;
			j.valueScaler = 0.01f;
			// The joints at -10, -11 and -12 are expected to give the IMU's Euler x, y and z, as
			// the last assert of this part shows.
			costume.joints.AddRange(new[] { j, Joint(-10), Joint(-11), Joint(-12) });
			dynamic imu = costume;
			imu.controlIMU = true;

			var frame = new byte[310];
			// 1200 at offset 4 is expected to read as 12 volts.
			Put(frame, 4, BitConverter.GetBytes((short) 1200));
			// Raw 300 with offset 100 and scaler 0.01 must give (300 + 100) * 0.01 = 4, both on
			// the costume joint and as the hinge's target.
			Put(frame, 6, BitConverter.GetBytes((short) 300));
			var q = Quaternion.Euler(30, -40, 170);
			// The IMU quaternion is written as floats in the order w, x, y, z from offset 288.
			Put(frame, 288, BitConverter.GetBytes(q.w));
			Put(frame, 292, BitConverter.GetBytes(q.x));
			Put(frame, 296, BitConverter.GetBytes(q.y));
			Put(frame, 300, BitConverter.GetBytes(q.z));
			Send((ushort) port, frame, () => costume.voltage.value == 12f);
			Assert.Equal(4f, j.Value, 4);
			Assert.Equal(4f, hinge.ValueTarget, 4);
			Assert.Equal(q.ToString(), imu.IMU.ToString());
			Assert.Equal(new[] { 30f, -40f, 170f }, new[] { costume.joints[1].Value, costume.joints[2].Value, costume.joints[3].Value });

			// After Bias, the same frame must read as the identity rotation and zero angles.
			imu.Bias();
			Send((ushort) port, frame, () => costume.joints[2].Value == 0);
			Assert.Equal(Quaternion.identity.ToString(), imu.IMU.ToString());
		}

		[Fact]
		public void LevshaReadsPowerAndSendsSwitches()
		{
			var c = Costume<ATCostumeLevsha>(10213);
			var frame = new byte[1472];
			// 6100, 4800 and 1500 are expected to read as 6.1 V, 48 V and 1.5 A, so each is
			// divided by 1000.
			Put(frame, 0x580, BitConverter.GetBytes((short) 6100));
			Put(frame, 0x58A, BitConverter.GetBytes((short) 4800));
			Put(frame, 0x58C, BitConverter.GetBytes((short) 1500));
			Send(10213, frame, () => c._6v1.voltage == 6.1f);
			Assert.Equal(48f, c._48v.voltage);
			Assert.Equal(1.5f, c._6v1.amperage);

			// its own TX frame comes back on loopback: the switches' flags are at 0x581, the high byte of _6v1's voltage
			c._6v1.active = true;
			c._12v.active = true;
			c.pps = 100;
			// The flags byte 0x11 lands in the high byte of _6v1's voltage and its low byte is 0,
			// so the voltage reads 0x1100 / 1000 = 4.352.
			Wait(() => c._6v1.voltage == 0x1100 / 1000f);

			Player.Quit();
			var tx = (byte[]) typeof(ATCostume).GetField("bufTX", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(c);
			// After Player.Quit the switch flags in the TX frame must be back to 0.
			Assert.Equal(0, tx[0x581]);
		}

		[Fact]
		public void FeedbackIsWrittenIntoTheTXFrame()
		{
			var go = new GameObject("fb");
			var motor = go.AddComponent<ATCostumeFeedbackMotor>();
			motor.control = new ATPackedData { index = 0x11, type = DataType._byte };
			motor.controlOnValue = 5;
			motor.controlOffValue = 2;
			motor.raw.index = 0x12;
			motor.posMin = new ATPackedData { index = 0x14, Value = -7 };
			motor.posMax = new ATPackedData { index = 0x16, Value = 7 };
			motor.KP = 2;
			motor.width = 0.5f;
			motor.rawValueOffset = 10;
			motor.rawValueMin = -20;
			motor.rawValueMax = 35;
			motor.value = -100;
			motor.useFeedback = true;
			var vibro = go.AddComponent<ATCostumeFeedbackVibro>();
			vibro.raw = new ATPackedData { index = 0x30, type = DataType._byte };

			var c = Costume<ATCostumeUKT3>(10214, u =>
			{
				var fb = Joint(6);
				fb.feedback = new ATCostumeFeedback[] { motor, vibro };
				// Beyond the first, each joint sits on a TX offset the feedback writes: control,
				// raw, posMin, posMax, the vibro, and one at 0x20, so tx() reads the costume's own
				// TX frame.
				u.joints.AddRange(new[] { fb, Joint(0x11, DataType._byte), Joint(0x12), Joint(0x14), Joint(0x16), Joint(0x30, DataType._byte), Joint(0x20, DataType._byte) });
				u.pps = 100;
			});
			Func<float[]> tx = () => new[] { c.joints[1].Value, c.joints[2].Value, c.joints[3].Value, c.joints[4].Value, c.joints[5].Value, c.joints[6].Value };
			Wait(() => tx()[1] == -20);
			// Control shows the on value 5, raw for a value of -100 stops at rawValueMin -20, and
			// the limits -7 and 7 are copied through.
			Assert.Equal(new[] { 5f, -20, -7, 7, 0, 3 }, tx());
			motor.value = 30;
			// A value of 30 must stop at rawValueMax 35.
			Wait(() => tx()[1] == 35);
			motor.useFeedback = false;
			// With useFeedback off, control must switch to controlOffValue 2.
			Wait(() => tx()[0] == 2);

			c.outControlIP = "127.0.0.1";
			c.outControlPort = 1;
			c.widthFeedback = 0.25f;
			// Turning outControl on must, within one frame, set useFeedback back on and copy
			// widthFeedback 0.25 into the motor's width.
			c.outControlActive = true;
			Run(1);
			Assert.True(motor.useFeedback);
			Assert.Equal(0.25f, motor.width);
		}
	}
}
