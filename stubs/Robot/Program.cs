// Stand-in for the robot's motor controller, not the controller itself.
// Robot TCPPORT JSONPORT NAME...: keeps one position per named motor, starting at 0; answers ATOutControl's
// requests on 127.0.0.1:TCPPORT, takes the JSON stream's targets on 127.0.0.1:JSONPORT, and prints the
// positions when they change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace AT
{
	static class Robot
	{
		static readonly Dictionary<string, float> motors = new Dictionary<string, float>();

		static void Main(string[] args)
		{
			foreach (var n in args.Skip(2)) motors[n] = 0;
			Print();

			var json = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(args[1])));
			new Thread(() =>
			{
				var from = new IPEndPoint(IPAddress.Any, 0);
				while (true)
				{
					var doc = JsonDocument.Parse(json.Receive(ref from));
					lock (motors)
					{
						foreach (var s in doc.RootElement.GetProperty("slaves").EnumerateArray())
						{
							var n = s.GetProperty("name").GetString();
							if (motors.ContainsKey(n)) motors[n] = s.GetProperty("target").GetSingle();
						}
						Print();
					}
				}
			}) { IsBackground = true }.Start();

			var tcp = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			tcp.Start();
			while (true)
			{
				var client = tcp.AcceptTcpClient();
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		static string last;

		static void Print()
		{
			var s = string.Join(" ", motors.Select(m => m.Key + "=" + m.Value.ToString(CultureInfo.InvariantCulture)));
			if (s != last) Console.WriteLine(s);
			last = s;
		}

		static void Serve(TcpClient client)
		{
			var stream = client.GetStream();
			var request = "";
			int b;
			while ((b = stream.ReadByte()) >= 0)
			{
				request += (char) b;
				if (!request.EndsWith(ATOutControl.Terminator)) continue;
				byte[] answer;
				lock (motors) answer = Answer(request.Substring(0, request.Length - 2));
				stream.Write(answer, 0, answer.Length);
				request = "";
			}
			client.Close();
		}

		static byte[] Answer(string request)
		{
			const string prefix = "robot:motors:";
			if (request == prefix + "list") return Result(string.Join(";", motors.Keys));
			var p = request.StartsWith(prefix) ? request.Substring(prefix.Length).Split(':') : new string[0];
			if (p.Length < 2) return Code(ATOutControl.EchoCode.ec_unknow);
			var names = p[0].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			if (names.Any(n => !motors.ContainsKey(n))) return Code(ATOutControl.EchoCode.ec_unknowID);
			if (p[1] == "POSGET" && p.Length == 2) return Result(string.Join(";", names.Select(n => motors[n].ToString(CultureInfo.InvariantCulture))));
			if (p[1] != "POSSET" || p.Length != 3) return Code(ATOutControl.EchoCode.ec_unknow);
			var values = p[2].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < names.Length && i < values.Length; ++i) motors[names[i]] = float.Parse(values[i], CultureInfo.InvariantCulture);
			Print();
			return Code(ATOutControl.EchoCode.ec_success);
		}

		static byte[] Code(ATOutControl.EchoCode code) => new[] { (byte) code };

		static byte[] Result(string text) => new[] { (byte) ATOutControl.EchoCode.ec_successRes }.Concat(Encoding.ASCII.GetBytes(text + ATOutControl.Terminator)).ToArray();
	}
}
