// The host's part for a scene, as Unity plays it: builds the objects inactive, sets their fields,
// activates them, sends the messages every frame and takes Inspector edits typed on standard input.
// Usage: Scene COSTUME [IP PORT | PORTNAME]   (COSTUME: ATCostumeUKT2, ATCostumeUKT3, ATCostumeUKT5, ATCostumeLevsha)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Spline;
using UnityEngine;

namespace AT
{
	static class Program
	{
		/// <summary>
		/// Every object made by Make, in creation order; Main relies on index 0 being the costume
		/// when it activates them, so the costume must be the first object made.
		/// </summary>
		static readonly List<GameObject> scene = new List<GameObject>();

		/// <summary>
		/// The object is deactivated before anything else is done with it, so its components can be
		/// set up before they get any message; a null parent leaves it at the root.
		/// </summary>
		static GameObject Make(string name, Transform parent = null)
		{
			var go = new GameObject(name);
			scene.Add(go);
			go.SetActive(false);
			go.transform.parent = parent;
			return go;
		}

		static T Joint<T>(string name) where T : ATJoint
		{
			var j = Make(name).AddComponent<T>();
			j.name = name;
			return j;
		}

		/// <summary>
		/// Lays out one motor's data from a single base offset: control as a byte at index, raw at
		/// index+1, posMin at index+3 and posMax at index+5, so a base of 0x21 gives 0x21, 0x22,
		/// 0x24 and 0x26.
		/// </summary>
		static ATCostumeFeedbackMotor Motor(GameObject go, int index)
		{
			var m = go.AddComponent<ATCostumeFeedbackMotor>();
			m.control.index = index;
			m.control.type = DataType._byte;
			m.raw.index = index + 1;
			m.posMin.index = index + 3;
			m.posMax.index = index + 5;
			return m;
		}

		static int Main(string[] args)
		{
			// args[0] names the costume class, looked up with an "AT." prefix in the assembly that
			// defines ATCostume; GetType with true throws on an unknown name, and no argument at
			// all throws before anything is built.
			var costume = (ATCostume) Make("costume").AddComponent(typeof(ATCostume).Assembly.GetType("AT." + args[0], true));
			// this scene's own settings point at this machine, never at the addresses in the code
			costume.outControlIP = "127.0.0.1";
			if (costume is ATCostumeUDP udp)
			{
				// For a UDP costume, args[1] is the IP and args[2] the port; ushort.Parse throws
				// on a port above 65535.
				udp.IP = args.Length > 1 ? args[1] : "127.0.0.1";
				if (args.Length > 2) udp.port = ushort.Parse(args[2]);
			}
			// For a serial costume, args[1] is the port name instead; a costume of neither kind
			// ignores the extra arguments.
			if (costume is ATCostumeSerialPort serial && args.Length > 1) serial.portName = args[1];

			var j1 = Joint<ATJointHinge>("J1");
			var link = Make("link", j1.transform);
			link.transform.localPosition = new Vector3(0, 1, 0);
			j1.gameObject.AddComponent<ATJointDependents>().dependents = new[] { new ATJointDependents.ATDependent { transform = link.transform, axis = Vector3.forward, scaler = 1 } };
			var j2 = Joint<ATJointHinge>("J2");
			var j3 = Joint<ATJointSlider>("J3");
			var vibro = Make("vibro", j1.transform).AddComponent<ATCostumeFeedbackVibro>();
			vibro.raw.index = 0x18;
			// Joint i reads its raw value at 6 + 2i (6, 8, 10) and has its motor at 0x11 + 0x10i
			// (0x11, 0x21, 0x31); only J1 also has the vibro, whose raw is at 0x18.
			costume.joints = new ATJoint[] { j1, j2, j3 }.Select((j, i) => new ATCostume.ATCostumeJoint
			{
				raw = new ATPackedData { index = 6 + 2 * i },
				joint = j,
				feedback = i == 0 ? new ATCostumeFeedback[] { Motor(j.gameObject, 0x11), vibro } : new ATCostumeFeedback[] { Motor(j.gameObject, 0x11 + 0x10 * i) }
			}).ToList();

			var spline = Make("spline").AddComponent<SplineLine>();
			spline.Points = new[] { new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 1) }.Select(p => new SplineLine.SplinePoint { point = p }).ToArray();
			var walker = Make("walker").AddComponent<SplineWalker>();
			walker.Spline = spline;
			walker.Mode = SplineWalker.SplineWalkerMode.PingPong;

			var camera = Make("camera");
			camera.AddComponent<Camera>();
			// The first-person camera is given the walker's object as its person.
			camera.AddComponent<ATCameraControl>().firstPersonMode.person = walker.gameObject;

			// as a loaded scene: the costume, made first, is activated last, after the joints it reads
			foreach (var go in scene.Skip(1).Append(scene[0])) go.SetActive(true);

			// Standard input is read on a background thread into this queue, so the frame loop
			// never waits on ReadLine; end of input queues "quit", so a piped script of commands
			// ends the scene once it has run.
			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string l;
				while ((l = Console.ReadLine()) != null) lines.Add(l);
				lines.Add("quit");
			}) { IsBackground = true }.Start();

			var sw = Stopwatch.StartNew();
			var last = sw.Elapsed.TotalSeconds;
			// Keys pressed by the key command; they are released right after the next frame, so
			// each is held for exactly one frame.
			var keys = new KeyCode[0];
			while (true)
			{
				string line;
				// All queued lines run before the next frame, so lines that arrive together act on
				// the same frame.
				while (lines.TryTake(out line))
				{
					var w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (w.Length == 0) continue;
					if (w[0] == "quit")
					{
						Player.Quit();
						return 0;
					}
					// A failing command, such as one naming an unknown KeyCode, prints its
					// innermost exception's message and the loop goes on.
					try { keys = Command(w, keys); }
					catch (Exception e) { Console.WriteLine(e.GetBaseException().Message); }
				}
				// The sleep spaces frames at least 16 ms apart, but the measured time is what
				// Frame gets, so a slow frame gets a larger delta.
				Thread.Sleep(16);
				var now = sw.Elapsed.TotalSeconds;
				Player.Frame((float) (now - last));
				last = now;
				foreach (var k in keys) Input.Release(k);
				keys = new KeyCode[0];
			}
		}

		static KeyCode[] Command(string[] w, KeyCode[] keys)
		{
			switch (w[0])
			{
				case "key":
					// key adds its keys to those of earlier key commands in the same batch and
					// holds them all; hold and release instead change a key until another command
					// changes it.
					keys = keys.Concat(w.Skip(1).Select(k => Enum.Parse<KeyCode>(k))).ToArray();
					foreach (var k in keys) Input.Hold(k);
					return keys;
				case "hold":
					Input.Hold(Enum.Parse<KeyCode>(w[1]));
					return keys;
				case "release":
					Input.Release(Enum.Parse<KeyCode>(w[1]));
					return keys;
				case "axis":
					// Every word between the command and the last one forms the axis name, so
					// "axis Mouse X 0.5" sets "Mouse X" to 0.5; the value takes a dot as its
					// decimal point.
					Input.SetAxis(string.Join(" ", w.Skip(1).Take(w.Length - 2)), float.Parse(w[w.Length - 1], CultureInfo.InvariantCulture));
					return keys;
			}
			// Any other first word is taken as an Inspector path.
			Inspector(w[0], w.Skip(1).ToArray());
			return keys;
		}

		/// <summary>
		/// Includes non-public members, so private fields can be read and set; static members are
		/// not found.
		/// </summary>
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// the Inspector: OBJECT.member[.member...] [VALUE...]
		static void Inspector(string path, string[] values)
		{
			var names = path.Split('.');
			// A path with no member, such as a bare "J1", gets the same message as an object that
			// does not exist.
			var go = GameObject.Find(names[0]);
			if (go == null || names.Length < 2)
			{
				Console.WriteLine("unknown object " + names[0]);
				return;
			}
			// Components other than the Transform come first, then the GameObject, then its
			// transform, so a member name on a component wins over the same name on the GameObject
			// or transform.
			var targets = go.GetComponents<Component>().Where(c => !(c is Transform)).Cast<object>().Concat(new object[] { go, go.transform });
			object target = targets.FirstOrDefault(t => Member(t, names[1]) != null);
			for (int i = 1; i < names.Length; ++i)
			{
				var m = target == null ? null : Member(target, names[i]);
				if (m == null)
				{
					Console.WriteLine("unknown member " + names[i] + " of " + path);
					return;
				}
				if (m is MethodInfo method)
				{
					var p = method.GetParameters();
					// A method ends the walk: its arguments are parsed from values in order, so
					// "costume.Save out.xml" calls Save("out.xml"); fewer values than parameters
					// throws, and Main prints that.
					var result = method.Invoke(target, p.Select((a, k) => Parse(values[k], a.ParameterType)).ToArray());
					if (method.ReturnType != typeof(void)) Console.WriteLine(path + " = " + result);
					return;
				}
				var field = m as FieldInfo;
				var property = m as PropertyInfo;
				// Only the last member of the path is set, and only when a value is given; members
				// before it are only read.
				if (i == names.Length - 1 && values.Length > 0)
				{
					if (m.IsDefined(typeof(ATReadOnly), true) || m.IsDefined(typeof(ATReadOnlyOnPlay), true) || (property != null && !property.CanWrite))
						Console.WriteLine(path + " is read-only");
					else if (field != null) field.SetValue(target, Parse(values[0], field.FieldType));
					else property.SetValue(target, Parse(values[0], property.PropertyType));
				}
				// The member is read after any set, so the line printed at the end shows the value
				// that was stored.
				target = field != null ? field.GetValue(target) : property.GetValue(target);
			}
			Console.WriteLine(path + " = " + target);
		}

		static MemberInfo Member(object target, string name)
		{
			// Walks from the runtime type up through its base types with DeclaredOnly, so a
			// private member declared in a base class is found, which the flags alone would miss;
			// the most derived declaration wins.
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var m = t.GetMember(name, Flags | BindingFlags.DeclaredOnly).FirstOrDefault(x => x is FieldInfo || x is PropertyInfo || x is MethodInfo);
				if (m != null) return m;
			}
			return null;
		}

		static object Parse(string value, Type type)
		{
			// Enum names match whatever their case; other values use the invariant culture, and
			// types that Convert.ChangeType cannot make from a string, such as Vector3, throw.
			if (type.IsEnum) return Enum.Parse(type, value, true);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
