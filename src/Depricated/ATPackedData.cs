/*
 * Describes one numeric field at byte offset index in a raw byte buffer, with its type set by
 * DataType. ReadValue decodes the field from a buffer and WriteValue encodes it back, while the
 * Value setter rounds and narrows each assignment to the type. The value is always held as a
 * float.
 */
using System;
using UnityEngine;

namespace AT
{
	[Serializable]
	public class ATPackedData
	{
		[SerializeField]
		private float _value;
		
		public int index = -1;

		public DataType type = DataType._int16;
		
		public float Value {
			get{ return _value; }
			set {
				// Rounding followed by an unchecked cast wraps out-of-range input: 300.4 as _byte
				// rounds to 300 and is stored as 44.
				switch(type)
				{					
					case DataType._byte:
						_value = (byte)Mathf.RoundToInt(value);
						break;
					case DataType._int16:
						_value = (Int16)Mathf.RoundToInt(value);
						break;
					case DataType._uint16:
						_value = (UInt16)Mathf.RoundToInt(value);
						break;
					case DataType._int32:
						_value = Mathf.RoundToInt(value);
						break;
					default:
						_value = value;
						break;

				}
			}
		}
	
		public void ReadValue(byte[] array)
		{
			// An invalid buffer or index leaves the value unchanged; BitConverter uses the
			// machine's byte order.
			if (array == null || index < 0 || index >= array.Length ) { return; }

			switch(type)
			{
				case DataType._byte:
					_value = array[index];
					break;
				case DataType._int16:
					_value = BitConverter.ToInt16(array, index);
					break;
				case DataType._uint16:
					_value = BitConverter.ToUInt16(array, index);
					break;
				case DataType._int32:
					_value = BitConverter.ToInt32(array, index);
					break;
				case DataType._float:
					_value = BitConverter.ToSingle(array, index);
					break;					
			}		 
		}
		
		public void WriteValue(ref byte[] array)
		{
			if (array == null || index < 0 || index >= array.Length) { return; }

			switch(type)
			{
				case DataType._byte:
					array[index] = (byte)Mathf.RoundToInt(_value);
					break;
				case DataType._int16:
				// Unsigned 16-bit values share the signed path: 40000 casts to -25536, whose two
				// bytes match those of 40000.
				case DataType._uint16:
					{
						byte[] temp_array = BitConverter.GetBytes((Int16)Mathf.RoundToInt(_value));
						array[index + 0] = temp_array[0];
						array[index + 1] = temp_array[1];
					}
					break;
				case DataType._int32:
					{
						byte[] temp_array = BitConverter.GetBytes(Mathf.RoundToInt(_value));
						array[index + 0] = temp_array[0];
						array[index + 1] = temp_array[1];
						array[index + 2] = temp_array[2];
						array[index + 3] = temp_array[3];
					}
					break;
				case DataType._float:
					{
						byte[] temp_array = BitConverter.GetBytes(_value);
						array[index + 0] = temp_array[0];
						array[index + 1] = temp_array[1];
						array[index + 2] = temp_array[2];
						array[index + 3] = temp_array[3];
					}
					break;					
			}
		}
	}

}
