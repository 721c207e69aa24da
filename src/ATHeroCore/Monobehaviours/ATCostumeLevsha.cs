/*
 * UDP device component for a power board with six switchable rails. Init stamps each of 72
 * sixteen-byte transmit slots with its index. CustomUpdate packs the six active flags into
 * transmit byte 0x581 under bufLockTX. OnData reads twelve signed 16-bit readings from offset
 * 0x580 into each rail's voltage and amperage. Destroy clears the flag byte and sends the buffer
 * three times over a new UdpClient.
 */
using System;
using System.Net.Sockets;
using UnityEngine;

namespace AT
{
	[AddComponentMenu("AT/Costume/Devices/Levsha")]
	public class ATCostumeLevsha : ATCostumeUDP
	{
		[Serializable]
		public class Power
		{
			public bool active;
			[ATReadOnly]
			public float voltage;
			[ATReadOnly]
			public float amperage;
		}

		[Header("Power")]
		public Power _6v1 = new Power();
		public Power _6v2 = new Power();
		public Power _8v1 = new Power();
		public Power _8v2 = new Power();
		public Power _12v = new Power();
		public Power _48v = new Power();

		protected override int GetBufLengthRX() => 1472;
		protected override int GetBufLengthTX() => 1472;

		protected override string ExtractId(byte[] buffer)
		{
			return id;
		}

		protected override void Init()
		{
			base.Init();
			// 72 slots of 16 bytes fill offsets 0 to 1151, inside the 1472-byte buffer.
			for (int i = 0; i < 72; ++i)
			{
				bufTX[16 * i + 0x00] = (byte) i;
			}
		}

		protected override void Destroy()
		{
			base.Destroy();
			var udp = new UdpClient();
			lock (bufLockTX)
			{
				// With zero flags, every rail is switched off in the frames sent on teardown.
				bufTX[0x581] = 0;
				udp.Send(bufTX, bufTX.Length, IP, port);
				udp.Send(bufTX, bufTX.Length, IP, port);
				udp.Send(bufTX, bufTX.Length, IP, port);
			}
		}

		protected override void OnData(byte[] buffer)
		{
			base.OnData(buffer);

			var index = 0x580;

			// Raw values are read in the machine's byte order and divided by 1000, so 6000 gives
			// 6.0.
			_6v1.voltage = BitConverter.ToInt16(buffer, index +  0) / 1000f;
			_6v2.voltage = BitConverter.ToInt16(buffer, index +  2) / 1000f;
			_8v1.voltage = BitConverter.ToInt16(buffer, index +  4) / 1000f;
			_8v2.voltage = BitConverter.ToInt16(buffer, index +  6) / 1000f;
			_12v.voltage = BitConverter.ToInt16(buffer, index +  8) / 1000f;
			// The 48 V rail is divided by 100 instead, so 4800 gives 48.0.
			_48v.voltage = BitConverter.ToInt16(buffer, index + 10) / 100f;

			_6v1.amperage = BitConverter.ToInt16(buffer, index + 12) / 1000f;
			_6v2.amperage = BitConverter.ToInt16(buffer, index + 14) / 1000f;
			_8v1.amperage = BitConverter.ToInt16(buffer, index + 16) / 1000f;
			_8v2.amperage = BitConverter.ToInt16(buffer, index + 18) / 1000f;
			_12v.amperage = BitConverter.ToInt16(buffer, index + 20) / 1000f;
			_48v.amperage = BitConverter.ToInt16(buffer, index + 22) / 100f;
		}
    
		protected override void CustomUpdate()
		{
			if (!Inited) return;

			lock (bufLockTX)
			{
				// One bit per rail, from 0x01 to 0x20: _6v1 and _12v active give 0x11.
				bufTX[0x581] = (byte)
				(
					(_6v1.active ? 0x01 : 0x00) |
					(_6v2.active ? 0x02 : 0x00) |
					(_8v1.active ? 0x04 : 0x00) |
					(_8v2.active ? 0x08 : 0x00) |
					(_12v.active ? 0x10 : 0x00) |
					(_48v.active ? 0x20 : 0x00)
				);
			}
		}
	}
}
