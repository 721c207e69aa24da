// Stand-in for the suit's controller board (a device), not the board itself.
// udp HOST PORT LENGTH [OFFSET:TYPE=VALUE...]: binds PORT, sends a LENGTH-byte frame holding the values
// (TYPE is an AT.DataType name) to HOST:PORT every 10 ms, and prints each received frame that differs
// from the one before as OFFSET=VALUE of its non-zero bytes.
// serial DEVICE [INDEX=VALUE...]: writes to DEVICE every 10 ms one UKT2 encoder packet of 30 encoders
// (INDEX 0-29, VALUE 0-4095), as ATCostumeUKT2 reads it.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AT
{
	public static class Suit
	{
		static int Number(string s) => Convert.ToInt32(s, s.StartsWith("0x") ? 16 : 10);

		static void Main(string[] args)
		{
			if (args[0] == "udp") Udp(args);
			else Serial(args);
		}

		static void Serial(string[] args)
		{
			var encoders = new int[30];
			foreach (var a in args.Skip(2))
			{
				var p = a.Split('=');
				encoders[Number(p[0])] = Number(p[1]);
			}
			var packet = Packet(encoders);
			using (var device = new FileStream(args[1], FileMode.Open, FileAccess.Write))
				while (true)
				{
					device.Write(packet, 0, packet.Length);
					device.Flush();
					Thread.Sleep(10);
				}
		}

		// SOP 0x00; hex of byte 0, byte 1 and the count; per encoder its low byte and high nibble; the CRC16, low byte first; EOPE '!'
		public static byte[] Packet(int[] encoders)
		{
			var data = new byte[3 + 2 * encoders.Length];
			data[2] = (byte) encoders.Length;
			var text = new StringBuilder("\0" + data[0].ToString("X2") + data[1].ToString("X2") + data[2].ToString("X2"));
			for (int i = 0; i < encoders.Length; ++i)
			{
				data[3 + 2 * i] = (byte) encoders[i];
				data[4 + 2 * i] = (byte) ((encoders[i] >> 8) & 0x0F);
				text.Append(data[3 + 2 * i].ToString("X2") + data[4 + 2 * i].ToString("X1"));
			}
			ushort crc = 0;
			foreach (var b in data)
			{
				crc ^= (ushort) (b << 8);
				for (int k = 0; k < 8; ++k) crc = (ushort) ((crc & 0x8000) != 0 ? (crc << 1) ^ 0x8BB7 : crc << 1);
			}
			text.Append(((crc & 0xFF) << 8 | crc >> 8).ToString("X4") + "!");
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		static void Udp(string[] args)
		{
			var port = int.Parse(args[2]);
			var frame = new byte[int.Parse(args[3])];
			foreach (var a in args.Skip(4))
			{
				var p = a.Split(':', '=');
				var d = new ATPackedData { index = Number(p[0]), type = Enum.Parse<DataType>(p[1]) };
				d.Value = float.Parse(p[2], CultureInfo.InvariantCulture);
				d.WriteValue(ref frame);
			}

			var u = new UdpClient(port);
			new Thread(() =>
			{
				byte[] last = null;
				var from = new IPEndPoint(IPAddress.Any, 0);
				while (true)
				{
					var f = u.Receive(ref from);
					if (last == null || !f.SequenceEqual(last))
						Console.WriteLine(string.Join(" ", f.Select((b, i) => b == 0 ? null : "0x" + i.ToString("x") + "=" + b).Where(s => s != null)));
					last = f;
				}
			}) { IsBackground = true }.Start();

			while (true)
			{
				u.Send(frame, frame.Length, args[1], port);
				Thread.Sleep(10);
			}
		}
	}
}
