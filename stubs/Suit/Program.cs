// Stand-in for the suit's controller board (a device), not the board itself.
// udp HOST PORT LENGTH [OFFSET:TYPE=VALUE...]: binds PORT, sends a LENGTH-byte frame holding the values
// (TYPE is an AT.DataType name) to HOST:PORT every 10 ms, and prints each received frame that differs
// from the one before as OFFSET=VALUE of its non-zero bytes.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AT
{
	static class Suit
	{
		static int Number(string s) => Convert.ToInt32(s, s.StartsWith("0x") ? 16 : 10);

		static void Main(string[] args)
		{
			if (args[0] == "udp") Udp(args);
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
