using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AT.Tests
{
	// Each test builds its objects as a scene would and ends play when done.
	public abstract class Scene : IDisposable
	{
		protected static T Add<T>(string name, Action<T> setup = null) where T : Component
		{
			var go = new GameObject(name);
			// Kept inactive so the setup runs before the component wakes.
			go.SetActive(false);
			var c = go.AddComponent<T>();
			setup?.Invoke(c);
			go.SetActive(true);
			return c;
		}

		protected static void Run(int frames, float dt = 0.02f)
		{
			for (int i = 0; i < frames; ++i) Player.Frame(dt);
		}

		// a UDP costume on loopback, sending nothing unless pps is set
		protected static T Costume<T>(ushort port, Action<T> setup = null) where T : ATCostumeUDP
		{
			var c = Add<T>("costume", u =>
			{
				u.IP = "127.0.0.1";
				u.port = port;
				// A pps of 0 keeps the costume from sending.
				u.pps = 0;
				u.AccelerationLimit = 0;
				u.joints = new System.Collections.Generic.List<ATCostume.ATCostumeJoint>();
				setup?.Invoke(u);
			});
			// One frame lets the costume start before it is returned.
			Run(1);
			return c;
		}

		protected static ATCostume.ATCostumeJoint Joint(int index, DataType type = DataType._int16, ATJoint joint = null)
		{
			// An empty feedback array, not null.
			return new ATCostume.ATCostumeJoint { raw = new ATPackedData { index = index, type = type }, joint = joint, feedback = new ATCostumeFeedback[0] };
		}

		// sends the frame to the costume until it has read it
		protected static void Send(ushort port, byte[] frame, Func<bool> done)
		{
			// Send never returns below 0, so the frame is resent on every poll until done holds.
			using (var u = new System.Net.Sockets.UdpClient()) Wait(() => done() || u.Send(frame, frame.Length, "127.0.0.1", port) < 0);
		}

		// waits up to 3 s for what another thread does, running frames meanwhile
		protected static void Wait(Func<bool> done)
		{
			// 150 × 20 ms gives 3 s.
			for (int i = 0; i < 150 && !done(); ++i)
			{
				System.Threading.Thread.Sleep(20);
				Run(1);
			}
			// Checked again so a timeout fails the test.
			Assert.True(done());
		}

		// what the frames print, as the GUI labels and logs go to the console
		protected static string Output(int frames)
		{
			var was = Console.Out;
			var o = new System.IO.StringWriter();
			Console.SetOut(o);
			try { Run(frames); }
			finally { Console.SetOut(was); }
			return o.ToString();
		}

		public virtual void Dispose()
		{
			// Player and Input are shared, which is why tests never run in parallel.
			Player.Quit();
		}
	}
}
