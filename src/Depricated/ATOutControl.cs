using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace AT
{
	/// <summary>
	/// Text requests end with CRLF. Each response starts with one EchoCode byte.
	/// </summary>
	public static class ATOutControl {
		public enum EchoCode : byte {
			ec_success               = 0xF0, // card execution was successful; no errors
			ec_successRes            = 0xF1, // card execution was successful; returned result
			ec_commandOld            = 0xF2, // deprecated command
			ec_deviceNotSupport      = 0xF3, // device does not support the command
			ec_versionNotSupport     = 0xF4, // command is not supported by this version of firmware
			ec_maxClients            = 0xFA, // The maximum number of clients
			ec_valueError            = 0xFC, // invalid value (out of range allowed)
			ec_unknowID              = 0xFD, // Channel ID not found
			ec_notAccess             = 0xFE, // access to channel blocked
			ec_unknow                = 0xFF  // Unknown error
		};

		public const	string	Terminator = "\r\n";

		public static	Encoding encoding = Encoding.Default;

		/// <summary>
		/// Returns the bytes sent, or -1 without a client or socket. Both ends must use the same
		/// encoding.
		/// </summary>
		public static int WriteRequest(TcpClient client, string value)
		{
			if (client == null || client.Client == null) { return -1; }

			byte[] valueBytes = encoding.GetBytes(value);
			byte[] terminatorBytes = encoding.GetBytes(Terminator);
			byte[] array = new byte[valueBytes.Length+terminatorBytes.Length];
			valueBytes.CopyTo(array, 0);
			terminatorBytes.CopyTo(array, valueBytes.Length);

			return client.Client.Send(array);
		}

		/// <summary>
		/// Only ec_successRes is followed by text up to CRLF, which str returns without the
		/// terminator. Returns the bytes consumed, -1 on no client or read failure, and 0 if not
		/// connected.
		/// </summary>
		public static int ReadResponce(TcpClient client, out byte value, out string str)
		{
			value = 0;
			str = "";
			
			if (client == null || client.Client == null) { return -1; }
			
			int cntTerm = Terminator.Length;
			string tempStr = "";
			
			int cnt = 0;
			byte tempByte = 0;
			bool valueRead = true;
			while (client.Connected) {
				
				if (!ReadByte(client, out tempByte))
				{
					cnt = -1;
					break;
				}				
				cnt++;
				
				if (valueRead)
				{
					value = tempByte;
					
					if (value != (byte)EchoCode.ec_successRes)
					{
						break;
					}
					valueRead = false;
				}
				else
				{
					// Decodes each byte on its own, so the payload must use a single-byte
					// encoding.
					string tempChar = encoding.GetString(new byte[1]{tempByte}, 0, 1);
					
					tempStr += tempChar;

					// Keeps only the last Terminator.Length characters as a sliding window for the
					// end check.
					if (tempStr.Length > cntTerm)
					{
						tempStr = tempStr.Remove(0, 1);
					}
					
					str += tempChar;
					
					if (tempStr.Equals(Terminator))
					{
						str = str.Remove(str.Length-cntTerm, cntTerm);
						break;
					}					

				}

				
			}
			return cnt;
		}

		/// <summary>
		/// Blocks for one byte. Returns false on an exception or on 0 bytes, which means the peer
		/// closed.
		/// </summary>
		private static bool ReadByte(TcpClient client, out byte Value)
		{
			Value = 0;
			byte[] array = new byte[1];
			int status = 0;
			try
			{
				status = client.Client.Receive(array);
				Value = array[0];
			}
			catch
			{
				status = -1;
			}
			return status > 0;
		}

	}
}
