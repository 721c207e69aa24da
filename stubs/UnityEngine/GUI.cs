// Stand-in for the Unity engine: GUI labels printed to the console, the screen and the cursor.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		MiddleCenter
	}

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment;
	}

	public static class GUI
	{
		internal static readonly Dictionary<Rect, string> drawn = new Dictionary<Rect, string>();

		/// <summary>
		/// Prints to the console and skips text unchanged at the same rect; Unity draws labels on
		/// screen.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style)
		{
			string last;
			if (drawn.TryGetValue(position, out last) && last == text) return;
			drawn[position] = text;
			Console.WriteLine(text);
		}
	}

	public static class Screen
	{
		public static int width => 1280;
	}

	public enum CursorMode
	{
		Auto
	}

	public enum CursorLockMode
	{
		None,
		Locked
	}

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}
}
