/*
 * Exercises ATCostumeUKT3's out-control TCP link and JSON UDP stream against local sockets. A
 * background thread plays the robot, answering each CRLF-terminated request with a canned reply.
 * The tests check the request order, the positions sent, feedback errors, closing after a bad
 * reply, JSON sent only while active, and ReadResponce parsing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace AT.Tests
{
	public class OutControlTests : Scene
	{
		static ATCostume.ATCostumeJoint Bound(string name, float value)
		{
			var j = Add<ATJointHinge>(name);
			j.name = name;
			j.ValueTarget = value;
			var fb = j.gameObject.AddComponent<ATCostumeFeedbackMotor>();
			var cj = Joint(6, DataType._int16, j);
			cj.feedback = new ATCostumeFeedback[] { fb };
			return cj;
		}

		[Fact]
		public void PosSetMovesListedJointsTowardValuesAndFeedbackGetsTheError()
		{
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			var requests = new BlockingCollection<string>();
			new Thread(() =>
			{
				using (var client = tcp.AcceptTcpClient())
				{
					var s = client.GetStream();
					var line = "";
					int b;
					while ((b = s.ReadByte()) >= 0)
					{
						line += (char) b;
						if (!line.EndsWith("\r\n")) continue;
						line = line.TrimEnd();
						requests.Add(line);
						// Lists J2;J1;robot, reports positions 1.5 and -2 for POSGET, and answers
						// anything else with a single code byte.
						var answer = line.EndsWith("list") ? "\xF1J2;J1;robot\r\n" : line.EndsWith("POSGET") ? "\xF1" + "1.5;-2\r\n" : "\xF0";
						s.Write(answer.Select(c => (byte) c).ToArray());
						line = "";
					}
				}
			}) { IsBackground = true }.Start();

			// J3 is missing from the robot's list, so POSGET and POSSET leave it out and its
			// feedback stays 0.
			var joints = new[] { Bound("J1", 4), Bound("J2", -6), Bound("J3", 1) };
			Run(10);
			var c = Costume<ATCostumeUKT3>(10221, u => u.joints.AddRange(joints));
			c.outControlIP = "127.0.0.1";
			c.outControlPort = (ushort) ((IPEndPoint) tcp.LocalEndpoint).Port;
			c.outControlPPS = 20;
			c.widthControl = 0.5f;
			c.widthFeedback = 0.1f;
			c.outControlActive = true;

			string r;
			var seen = new List<string>();
			while (requests.TryTake(out r, 3000) && seen.Count(x => x.Contains("POSSET")) < 2) seen.Add(r);
			Assert.Equal("robot:motors:list", seen[0]);
			Assert.Equal("robot:motors:J1;J2;:POSGET", seen[1]);
			// widthControl 0.5 moves halfway from the reported position to the target: 1.5 toward
			// 4 gives 2.75, and -2 toward -6 gives -4. The second POSSET halves the gap from the
			// first set point instead: 3.375 and -5.
			Assert.Equal("robot:motors:J1;J2;:POSSET:2.75;-4;", seen[2]);
			Assert.Equal("robot:motors:J1;J2;:POSGET", seen[3]);
			Assert.Equal("robot:motors:J1;J2;:POSSET:3.375;-5;", seen[4]);
			// Feedback is the target minus the reported position: 4 - 1.5 = 2.5 and -6 - (-2) =
			// -4.
			Assert.Equal(2.5f, joints[0].feedback[0].value);
			Assert.Equal(-4f, joints[1].feedback[0].value);
			Assert.Equal(0f, joints[2].feedback[0].value);
			c.outControlActive = false;
			tcp.Stop();
		}

		[Fact]
		public void FailedExchangeClosesItsConnectionBeforeRetrying()
		{
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			var c = Costume<ATCostumeUKT3>(10223, u => u.joints.Add(Bound("J1", 0)));
			c.outControlIP = "127.0.0.1";
			c.outControlPort = (ushort) ((IPEndPoint) tcp.LocalEndpoint).Port;
			c.outControlActive = true;
			using (var client = tcp.AcceptTcpClient())
			{
				var s = client.GetStream();
				s.ReadTimeout = 3000;
				// the list, then a position that doesn't parse
				s.Write("\xF1J1\r\n\xF1x\r\n".Select(ch => (byte) ch).ToArray());
				var buf = new byte[256];
				// A 3 s read timeout throws, so the loop ends normally only when the costume
				// closes its side.
				while (s.Read(buf, 0, buf.Length) > 0) { }
			}
			c.outControlActive = false;
			tcp.Stop();
		}

		[Fact]
		public void JsonStreamSendsTargetsOnlyWhileActive()
		{
			using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				u.Client.ReceiveTimeout = 300;
				var c = Costume<ATCostumeUKT3>(10222, k => k.joints.AddRange(new[] { Bound("J1", 0), Bound("J2", 0) }));
				c.jsonHost = "127.0.0.1";
				c.jsonPort = (ushort) ((IPEndPoint) u.Client.LocalEndPoint).Port;
				c.jsonPPS = 100;
				c.joints[0].Value = 3;
				c.joints[1].Value = -1;
				var from = new IPEndPoint(IPAddress.Any, 0);
				// While out-control is inactive, no JSON arrives and the 300 ms receive timeout
				// throws.
				Assert.Throws<SocketException>(() => u.Receive(ref from));

				c.outControlIP = "127.0.0.1";
				c.outControlPort = 1;
				c.widthControl = 0.5f;
				c.outControlActive = true;
				// Each target is widthControl times the joint's Value: 0.5 * 3 = 1.5 and 0.5 * -1
				// = -0.5.
				Assert.Equal("{\"slaves\":[{\"name\":\"J1\",\"mode\":\"position\",\"target\":1.5},{\"name\":\"J2\",\"mode\":\"position\",\"target\":-0.5}]}", Encoding.ASCII.GetString(u.Receive(ref from)));
			}
		}

		[Fact]
		public void ReadResponceReturnsCodeAloneOrTextUpToTerminator()
		{
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			using (var client = new TcpClient("127.0.0.1", ((IPEndPoint) tcp.LocalEndpoint).Port))
			using (var server = tcp.AcceptTcpClient())
			{
				server.GetStream().Write(new byte[] { 0xFD, (byte) 'x', 0xF1, (byte) 'a', (byte) ';', (byte) 'b', 13, 10 });
				byte code;
				string text;
				// A lone 0xFD returns 1 with empty text; the stray 'x' after it is taken off the
				// socket before the next read.
				Assert.Equal(1, ATOutControl.ReadResponce(client, out code, out text));
				Assert.Equal((byte) ATOutControl.EchoCode.ec_unknowID, code);
				Assert.Equal("", text);
				client.Client.Receive(new byte[1]);
				// 6 counts the code byte, three text bytes and CR LF; the text excludes the
				// terminator.
				Assert.Equal(6, ATOutControl.ReadResponce(client, out code, out text));
				Assert.Equal((byte) ATOutControl.EchoCode.ec_successRes, code);
				Assert.Equal("a;b", text);
				server.Close();
				// Returns -1 once the peer has closed and no bytes remain.
				Assert.Equal(-1, ATOutControl.ReadResponce(client, out code, out text));
			}
			tcp.Stop();
		}
	}
}
