/*
 * Turns the data bytes of a CAN packet into a value of struct type T, wrapped in a result that
 * carries a success flag and a message. Only the bytes at indexes 4 to 7 are read as payload, and
 * narrower types take their value from the first bytes of that slice. Signed and unsigned 32, 16
 * and 8 bit integers are supported; any other T, or any exception while reading, gives a failed
 * result instead of a throw.
 */
using CanopenTunnel.Model;
using System;

namespace CanopenTunnel.Controller.Helper
{
    public class CanPacketReader<T> where T : struct
    {
        public static CanPacketReadResult<T> ReadData(byte[] canPacketData)
        {
            try
            {
                // A packet shorter than 8 bytes throws IndexOutOfRangeException here and a null
                // array throws NullReferenceException; the catch below turns both into a failed
                // result.
                byte[] validPayload = new byte[] { canPacketData[4], canPacketData[5], canPacketData[6], canPacketData[7] };

                if (typeof(T) == typeof(Int32))
                {
                    // BitConverter follows the machine's byte order, so on little-endian hardware
                    // payload bytes 01 00 00 00 give 1. The (T)(Object) box and unbox is needed
                    // because an int cannot be cast straight to a type parameter.
                    return new CanPacketReadResult<T>((T)(Object)BitConverter.ToInt32(validPayload, 0), true, "Success");
                }
                else if (typeof(T) == typeof(UInt32))
                {
                    return new CanPacketReadResult<T>((T)(Object)BitConverter.ToUInt32(validPayload, 0), true, "Success");
                }
                else if (typeof(T) == typeof(Int16))
                {
                    return new CanPacketReadResult<T>((T)(Object)BitConverter.ToInt16(validPayload, 0), true, "Success");
                }
                else if (typeof(T) == typeof(UInt16))
                {
                    return new CanPacketReadResult<T>((T)(Object)BitConverter.ToUInt16(validPayload, 0), true, "Success");
                }
                else if (typeof(T) == typeof(SByte))
                {
                    return new CanPacketReadResult<T>((T)(Object)Convert.ToSByte(validPayload[0]), true, "Success");
                }
                else if (typeof(T) == typeof(Byte))
                {
                    return new CanPacketReadResult<T>((T)(Object)validPayload[0], true, "Success");
                }
                else
                {
                    return new CanPacketReadResult<T>("Type not avaible", false);
                }
            }
            catch (Exception e)
            {
                return new CanPacketReadResult<T>(e.Message, false);
            }
        }
    }
}
