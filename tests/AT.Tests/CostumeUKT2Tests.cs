/*
 * Drives an ATCostumeUKT2 over a socat pty pair. The test writes Suit packets of encoder values
 * into the "-suit" end and checks that the costume reads them from the other end and sets the
 * hinge target and the second joint's value. Packets with an altered next-to-last byte, a 31st
 * encoder or a cut tail ending in '!' leave the last good value in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AT.Tests
{
	// the serial line is a pty pair made by socat, as on the README
	public class CostumeUKT2Tests : Scene
	{
		const string Line = "/tmp/at-tests-ukt2";
		readonly Process socat;

		public CostumeUKT2Tests()
		{
			File.Delete(Line);
			File.Delete(Line + "-suit");
			socat = Process.Start("socat", "pty,raw,echo=0,link=" + Line + " pty,raw,echo=0,link=" + Line + "-suit");
			// Polls up to 100 times at 20 ms each, about 2 s, until socat has made both links; the
			// constructor goes on even if they never appear.
			for (int i = 0; i < 100 && !(File.Exists(Line) && File.Exists(Line + "-suit")); ++i) Thread.Sleep(20);
		}

		public override void Dispose()
		{
			base.Dispose();
			socat.Kill();
			socat.WaitForExit();
		}

		static int[] Encoders(int count, int value)
		{
			var e = new int[count];
			e[0] = value;
			// The test expects slot 29 on the second joint, so count must be at least 30.
			e[29] = 0xABC;
			return e;
		}

		[Fact]
		public void PacketsReachJointsAndBadOnesAreDropped()
		{
			var hinge = Add<ATJointHinge>("J1", h => h.limitMax = 5000);
			var c = Add<ATCostumeUKT2>("costume", u =>
			{
				u.portName = Line;
				u.AccelerationLimit = 0;
				u.joints = new System.Collections.Generic.List<ATCostume.ATCostumeJoint> { Joint(2, DataType._int16, hinge), Joint(60) };
			});
			using (var device = new FileStream(Line + "-suit", FileMode.Open, FileAccess.Write))
			{
				Action<byte[]> write = p =>
				{
					device.Write(p, 0, p.Length);
					device.Flush();
				};
				Wait(() =>
				{
					write(Suit.Packet(Encoders(30, 0x345)));
					return hinge.ValueTarget == 0x345;
				});
				Assert.Equal(0xABC, c.joints[1].Value);

				var crc = Suit.Packet(Encoders(30, 7));
				crc[crc.Length - 2] = (byte) (crc[crc.Length - 2] == '0' ? '1' : '0');
				write(crc);
				write(Suit.Packet(Encoders(31, 7)));
				var cut = Suit.Packet(Encoders(30, 7));
				write(cut.Take(cut.Length - 5).Concat(new[] { (byte) '!' }).ToArray());
				Thread.Sleep(200);
				Run(2);
				Assert.Equal(0x345, hinge.ValueTarget);

				write(Suit.Packet(Encoders(30, 7)));
				Wait(() => hinge.ValueTarget == 7);
			}
		}
	}
}
