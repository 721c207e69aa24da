/*
 * Reads a serial stream of framed ASCII-hex packets and turns valid encoder packets into a 62-byte
 * record for the base class. OnData collects bytes after a SOP byte into _bufASCII until an EOPE
 * or EOPC byte closes the frame. OnPack then decodes the frame into _bufHEX, checks its length
 * against 30 encoders and a CRC16, copies the result into _deviceData and calls base.OnData.
 * Command frames reach OnPack but nothing is done with them. The port name is kept as the port
 * attribute in the config XML.
 */
using System;
using System.Text;
using System.Xml.Linq;
using UnityEngine;

namespace AT
{
	public class ATCostumeUKT2 : ATCostumeSerialPort
	{
		/// <summary>
		/// Two header bytes followed by 60 encoder bytes; this length also sets the receive buffer
		/// size.
		/// </summary>
		private byte[] _deviceData = new byte[62];

		protected override void SaveConfig(XElement root)
		{
			root.Add(new XAttribute(XName.Get("port"), portName));
		}

		protected override void LoadConfig(XElement root)
		{
			portName = ATHelperXML.XElementAttributeValueByName(root, "port");
		}

		protected override int GetBufLengthRX() => _deviceData.Length;
		protected override int GetBufLengthTX() => 0;

		protected override string ExtractId(byte[] buffer) => "";

		private void OnPack(byte[] dataASCII, int count, PackType type)
		{
			switch (type)
			{
				case PackType.encoder:
				{
					// This is the shortest possible frame: six header characters plus four CRC
					// characters.
					if (count < 0x0a)
					{
						return;
					}

					// Three two-character hex bytes, the two header bytes and the encoder count,
					// go into _bufHEX[0..2].
					if
					(
						TryHex2Byte(ASCII.GetString(dataASCII, 0x00, 0x02), out _bufHEX[0x00]) == false ||
						TryHex2Byte(ASCII.GetString(dataASCII, 0x02, 0x02), out _bufHEX[0x01]) == false ||
						TryHex2Byte(ASCII.GetString(dataASCII, 0x04, 0x02), out _bufHEX[0x02]) == false
					)
					{
						return;
					}

					// Each encoder takes three characters, so 30 encoders require 30*3+10 = 100
					// characters.
					if (_bufHEX[0x02] * 0x03 + 0x0a != count || _encoderCounts != _bufHEX[0x02])
					{
						return;
					}

					int index = 0x06;
					int l = 0x03;
					// Each encoder yields one byte from two characters and one from a single
					// character. For 30 encoders, index ends at 96, leaving the four CRC
					// characters, and l ends at 63.
					for (; index < count - 0x04; index += 0x03)
					{
						if
						(
							TryHex2Byte(ASCII.GetString(dataASCII, index + 0x00, 0x02), out _bufHEX[l + 0x00]) == false ||
							TryHex2Byte(ASCII.GetString(dataASCII, index + 0x02, 0x01), out _bufHEX[l + 0x01]) == false
						)
						{
							return;
						}

						l += 0x02;
					}

					ushort crc = 0;
					// The CRC covers every decoded byte, including the count. The transmitted CRC
					// is byte-swapped by TryHex2U16 before the comparison.
					if (TryHex2U16(ASCII.GetString(dataASCII, index, 0x04), out crc) == false || CRC16.Compute(_bufHEX, 0, l) != crc)
					{
						return;
					}

					Array.Copy(_bufHEX, 0x00, _deviceData, 0x00, 0x02);
					// The count byte at index 2 is dropped, and encoder bytes 3..62 land at 2..61.
					Array.Copy(_bufHEX, 0x03, _deviceData, 0x02, 0x3c);

					// Calls the base handler directly, so the decoded record bypasses this class's
					// framing OnData.
					base.OnData(_deviceData);
				}
				break;
			}
		}

		private enum PackType
		{
			unknow,
			encoder,
			command,
		}

		private const int _encoderCounts = 30;

		private static class CRC16
		{
			private static readonly ushort[] Table =
			{
				0, 35767, 40153, 5998, 45573, 14770, 11996, 42347,
				61373, 25610, 29540, 63699, 23992, 54799, 49505, 19158,
				21709, 57210, 51220, 17315, 59080, 28031, 31249, 61862,
				47984, 12487, 10153, 44062, 2421, 33474, 38316, 7707,
				43418, 8749, 13635, 48884, 7071, 36904, 34630, 3313,
				17959, 52624, 56062, 20809, 62498, 32661, 26875, 58188,
				64855, 30432, 24974, 59961, 20306, 50405, 54155, 22588,
				4842, 39261, 36403, 1412, 41199, 11096, 15414, 46977,
				55427, 21300, 17498, 53229, 27270, 57649, 63071, 32232,
				14142, 48265, 44007, 8272, 34107, 3724, 6626, 37461,
				35918, 2041, 4247, 39712, 15947, 46588, 41618, 10533,
				25587, 59460, 65322, 29853, 53750, 23105, 19759, 50840,
				28953, 64174, 60864, 26231, 49948, 18603, 24517, 54386,
				40612, 5395, 637, 35274, 11425, 42774, 45176, 15311,
				9684, 44643, 47373, 12986, 38865, 7270, 2824, 32959,
				51817, 16862, 22192, 56583, 30828, 62427, 58549, 28418,
				15025, 45318, 42600, 11743, 34996, 771, 5229, 40922,
				54540, 24251, 18901, 49762, 26377, 60606, 64464, 28775,
				28284, 58827, 62117, 30994, 56441, 22478, 16544, 51991,
				33217, 2678, 7448, 38575, 13252, 47219, 44829, 9386,
				37675, 6300, 4082, 33861, 8494, 43673, 48631, 13888,
				31894, 63265, 57423, 27640, 52883, 17700, 21066, 55805,
				51174, 19537, 23359, 53384, 30179, 65108, 59706, 25229,
				10331, 41964, 46210, 16181, 39518, 4585, 1671, 36144,
				57906, 27013, 32491, 62812, 20535, 56192, 52462, 18265,
				3471, 34360, 37206, 6881, 49034, 13373, 9043, 43236,
				46847, 15688, 10790, 41361, 1274, 36685, 38947, 5012,
				22850, 54005, 50587, 20012, 60231, 24816, 30622, 64553,
				19368, 49183, 55153, 23750, 63917, 29210, 25972, 61123,
				42005, 12194, 14540, 45947, 5648, 40359, 35529, 382,
				8037, 38098, 33724, 2059, 44384, 9943, 12729, 47630,
				61656, 31599, 27649, 59318, 17117, 51562, 56836, 21939
			};

			/// <summary>
			/// Table-driven 16-bit CRC starting from 0. Here count acts as the exclusive end
			/// position, not as a length.
			/// </summary>
			public static ushort Compute(byte[] buffer, int index, int count)
			{
				ushort crc16 = 0;
				for (int i = index; i < count; ++i)
				{
					crc16 = (ushort) ((crc16 << 8) ^ Table[((crc16 >> 8) ^ buffer[i]) & 0xFF]);
				}
				return crc16;
			}
		}

		private const byte SOP = 0x00;
		private const byte EOPE = 0x21;
		private const byte EOPC = 0x23;

		private readonly Encoding ASCII = Encoding.ASCII;

		private byte[] _bufASCII = new byte[0x1000];
		private byte[] _bufHEX = new byte[0x400];
		/// <summary>
		/// A negative value means waiting for SOP. It starts at 0, so bytes before the first SOP
		/// are collected.
		/// </summary>
		private int _bufIndexASCII;

		protected override void OnData(byte[] data)
		{
			for (int i = 0; i < data.Length; ++i)
			{
				if (_bufIndexASCII < 0)
				{
					if (data[i] == SOP)
					{
						_bufIndexASCII = 0;
					}

					continue;
				}

				if (data[i] == EOPE || data[i] == EOPC)
				{
					// Empty frames are ignored; the index is reset either way.
					if (_bufIndexASCII > 0)
					{
						OnPack(_bufASCII, _bufIndexASCII, data[i] == EOPE ? PackType.encoder : data[i] == EOPC ? PackType.command : PackType.unknow);
					}
					_bufIndexASCII = -1;
					continue;
				}

				_bufASCII[_bufIndexASCII] = data[i];
				++_bufIndexASCII;

				// A frame reaching 4096 bytes is dropped, and the reader waits for the next SOP.
				if (_bufIndexASCII >= _bufASCII.Length)
				{
					_bufIndexASCII = -1;
					continue;
				}
			}
		}

		private bool TryHex2Byte(string hex, out byte value) => byte.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out value);

		private bool TryHex2U16(string hex, out ushort value)
		{
			var result = ushort.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out value);
			// Swaps the two bytes, so the text ABCD yields 0xCDAB.
			value = (ushort) (value << 8 | value >> 8);
			return result;
		}
	}
}
