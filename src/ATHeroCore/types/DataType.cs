/*
 * Enumerates value encodings: byte, signed and unsigned 16-bit, 32-bit, float.
 */
using System;

namespace AT
{
    [Serializable]
    public enum DataType
    {
        _byte,
        _int16,
        _uint16,
        _int32,
        _float
    }
}
