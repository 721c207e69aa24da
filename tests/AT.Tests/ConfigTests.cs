/*
 * Checks the costume's XML settings: Save followed by Load into a new costume, Load under a
 * culture that uses a comma decimal separator, and an enabled costume that loads cfg.xml from the
 * current directory. Each costume is made inactive by Fresh or by the Scene helpers. Joint entries
 * are matched to the costume's joints by name, not by position, and unknown names are skipped.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

namespace AT.Tests
{
	public class ConfigTests : Scene
	{
		static ATCostume.ATCostumeJoint Named(string name, int index = 6)
		{
			var j = Joint(index);
			j.name = name;
			return j;
		}

		static ATCostumeUKT2 Fresh()
		{
			var go = new GameObject("costume");
			go.SetActive(false);
			return go.AddComponent<ATCostumeUKT2>();
		}

		[Fact]
		public void SaveThenLoadRestoresSettings()
		{
			var a = Fresh();
			a.portName = "/dev/ttyS9";
			a.id = "AT.7";
			a.pps = 123;
			a.outControlIP = "127.0.0.2";
			a.outControlPort = 2001;
			a.outControlPPS = 45;
			a.jsonHost = "127.0.0.3";
			a.jsonPort = 2002;
			a.jsonPPS = 67;
			a.joints = new System.Collections.Generic.List<ATCostume.ATCostumeJoint> { Named("J1"), Named("J2") };
			a.joints[1].raw = new ATPackedData { index = 40, type = DataType._float };
			a.joints[1].rawValueOffset = -1.5f;
			a.joints[1].valueScaler = 0.25f;
			var file = Path.GetTempFileName();
			a.Save(file);

			var b = Fresh();
			// b lists the joints in the other order, and J1 with raw index 8, so J2's saved index
			// 40 must land on b.joints[0] and J1 must get back the 6 saved for it.
			b.joints = new System.Collections.Generic.List<ATCostume.ATCostumeJoint> { Named("J2"), Named("J1", 8) };
			b.Load(file);
			File.Delete(file);
			Assert.Equal(new object[] { "/dev/ttyS9", "AT.7", (ushort) 123, "127.0.0.2", (ushort) 2001, (ushort) 45, "127.0.0.3", (ushort) 2002, (ushort) 67 },
				new object[] { b.portName, b.id, b.pps, b.outControlIP, b.outControlPort, b.outControlPPS, b.jsonHost, b.jsonPort, b.jsonPPS });
			Assert.Equal(new object[] { 40, DataType._float, -1.5f, 0.25f }, new object[] { b.joints[0].raw.index, b.joints[0].raw.type, b.joints[0].rawValueOffset, b.joints[0].valueScaler });
			Assert.Equal(6, b.joints[1].raw.index);
		}

		[Fact]
		public void LoadReadsDotOffsetsUnderACommaCulture()
		{
			var file = Path.GetTempFileName();
			// The offset and scaler are written with dots, so a Load that parsed with the current
			// culture would misread them under the comma culture set below.
			File.WriteAllText(file, "<costume><joints><joint name=\"J1\" scaler=\"0.5\"><raw index=\"6\" offset=\"-1.5\" /></joint></joints></costume>");
			var was = CultureInfo.CurrentCulture;
			var comma = (CultureInfo) CultureInfo.InvariantCulture.Clone();
			comma.NumberFormat.NumberDecimalSeparator = ",";
			comma.NumberFormat.NumberGroupSeparator = ".";
			var c = Fresh();
			c.joints = new System.Collections.Generic.List<ATCostume.ATCostumeJoint> { Named("J1") };
			// Set only around Load and restored in finally, so a failing Load cannot leave the
			// comma culture in place for later tests.
			CultureInfo.CurrentCulture = comma;
			try { c.Load(file); }
			finally
			{
				CultureInfo.CurrentCulture = was;
				File.Delete(file);
			}
			Assert.Equal(new[] { -1.5f, 0.5f }, new[] { c.joints[0].rawValueOffset, c.joints[0].valueScaler });
		}

		[Fact]
		public void EnabledCostumeLoadsCfgXmlAndSkipsUnknownJoints()
		{
			var dir = Directory.CreateTempSubdirectory().FullName;
			var was = Directory.GetCurrentDirectory();
			File.WriteAllText(Path.Combine(dir, "cfg.xml"),
				"<costume id=\"AT.cfg\" pps=\"0\"><joints>" +
				"<joint name=\"J9\" scaler=\"3\"><raw index=\"30\" type=\"_byte\" offset=\"1\" /></joint>" +
				"<joint name=\"J2\" scaler=\"2\"><raw index=\"20\" type=\"_uint16\" offset=\"5\" /></joint>" +
				"</joints></costume>");
			// The costume is expected to find cfg.xml in the current directory, so the test moves
			// into the temporary one and moves back in finally before deleting it.
			Directory.SetCurrentDirectory(dir);
			try
			{
				var j1 = Add<ATJointHinge>("J1", j => j.name = "J1");
				var j2 = Add<ATJointHinge>("J2", j => j.name = "J2");
				var c = Costume<ATCostumeUKT3>(10231, u => u.joints.AddRange(new[] { Joint(6, DataType._int16, j1), Joint(8, DataType._int16, j2) }));
				Assert.Equal("AT.cfg", c.id);
				// The file has no J1 entry, so J1 keeps the index, type, offset 0 and scaler 1 it
				// was given in code; J9 matches no joint and is skipped.
				Assert.Equal(new object[] { 6, DataType._int16, 0f, 1f }, new object[] { c.joints[0].raw.index, c.joints[0].raw.type, c.joints[0].rawValueOffset, c.joints[0].valueScaler });
				Assert.Equal(new object[] { 20, DataType._uint16, 5f, 2f }, new object[] { c.joints[1].raw.index, c.joints[1].raw.type, c.joints[1].rawValueOffset, c.joints[1].valueScaler });
			}
			finally
			{
				Directory.SetCurrentDirectory(was);
				Directory.Delete(dir, true);
			}
		}
	}
}
