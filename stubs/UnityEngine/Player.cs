// Stand-in for the Unity engine: the player loop that sends the messages each frame, Time and Debug.
// Player.Frame and Player.Quit are the stand-in's own, for the host that plays the scene; they are not Unity's API.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Player
	{
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<(MonoBehaviour, IEnumerator, int)> nextFrame = new List<(MonoBehaviour, IEnumerator, int)>();
		static readonly List<(MonoBehaviour, IEnumerator, int)> endOfFrame = new List<(MonoBehaviour, IEnumerator, int)>();
		static int frame;
		static float fixedTime;

		public static void Frame(float deltaTime)
		{
			++frame;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			foreach (var b in Enabled())
				if (!b.started)
				{
					b.started = true;
					b.Send("Start");
				}
			// Time.deltaTime stays the frame's delta inside FixedUpdate here, whereas Unity
			// reports fixedDeltaTime there.
			for (fixedTime += deltaTime; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
				Send("FixedUpdate");
			Send("Update");
			Resume(nextFrame);
			Send("OnGUI");
			Resume(endOfFrame);
			Input.EndFrame();
		}

		public static void Quit()
		{
			foreach (var b in Enabled()) b.Deactivate();
			GUI.drawn.Clear();
		}

		static MonoBehaviour[] Enabled() => behaviours.FindAll(b => b.enabled).ToArray();

		static void Send(string message)
		{
			foreach (var b in Enabled())
				if (b.started) b.Send(message);
		}

		static void Resume(List<(MonoBehaviour, IEnumerator, int)> list)
		{
			var due = list.FindAll(c => c.Item3 < frame || list == endOfFrame);
			list.RemoveAll(due.Contains);
			foreach (var c in due) Step(c.Item1, c.Item2);
		}

		internal static void Step(MonoBehaviour owner, IEnumerator routine)
		{
			try
			{
				if (!routine.MoveNext()) return;
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				return;
			}
			(routine.Current is WaitForEndOfFrame ? endOfFrame : nextFrame).Add((owner, routine, frame));
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		/// <summary>
		/// Prints exactly as Log does, whereas Unity marks the entry as a warning.
		/// </summary>
		public static void LogWarning(object message) => Console.WriteLine(message);
	}
}
