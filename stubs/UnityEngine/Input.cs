// Stand-in for the Unity engine: input over key and axis state that the host sets (Hold, Release, SetAxis are the stand-in's own).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		A, D, E, Q, S, W,
		F1, F2, F3, F4,
		LeftAlt, RightAlt,
		Mouse0, Mouse1, Mouse2
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> last = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static void Hold(KeyCode key) => held.Add(key);
		public static void Release(KeyCode key) => held.Remove(key);
		public static void SetAxis(string axisName, float value) => axes[axisName] = value;

		internal static void EndFrame()
		{
			last.Clear();
			last.UnionWith(held);
		}

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => !held.Contains(KeyCode.Mouse0 + button) && last.Contains(KeyCode.Mouse0 + button);

		public static float GetAxis(string axisName)
		{
			float v;
			if (axes.TryGetValue(axisName, out v)) return v;
			// Gives raw -1, 0 or 1 from A and D, without the smoothing Unity applies to GetAxis.
			if (axisName == "Horizontal") return (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0);
			if (axisName == "Vertical") return (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0);
			// Unknown axis names give 0 here; Unity throws an ArgumentException.
			return 0;
		}
	}
}
