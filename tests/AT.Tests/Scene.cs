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
			Player.Quit();
		}
	}
}
