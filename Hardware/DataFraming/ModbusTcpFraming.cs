/*
 * Builds and checks Modbus TCP frames. Frame writes the transaction id big-endian and leaves the
 * protocol id at 0 from the new array's zero fill. Unframe accepts a frame only when its protocol
 * id is 0 and its length field matches the bytes that follow it.
 */
using System;

namespace Pelbemex.GarleDor.Hardware.DataFraming
{
    /// <summary>
    /// Modbus TCP: the MBAP header (transaction id, protocol 0, length, unit id) before the PDU.
    /// </summary>
    public class ModbusTcpFraming : ModbusFraming
    {
        public const int HeaderLength = 7;

        public override byte[] Frame(byte unit, byte[] pdu, ushort transactionId)
        {
            byte[] frame = new byte[pdu.Length + HeaderLength];
            frame[0] = (byte)(transactionId >> 8);
            frame[1] = (byte)transactionId;
            // The length counts the unit byte and the PDU. A 5-byte read PDU gives a length of 6
            // in a 12-byte frame.
            int length = pdu.Length + 1;
            frame[4] = (byte)(length >> 8);
            frame[5] = (byte)length;
            frame[6] = unit;
            Array.Copy(pdu, 0, frame, HeaderLength, pdu.Length);
            return frame;
        }

        public override byte[] Unframe(byte[] frame, out byte unit, out ushort transactionId)
        {
            unit = 0;
            transactionId = 0;
            // At least one PDU byte is required. A frame that is cut short or carries extra bytes
            // fails the length check.
            if (frame == null || frame.Length < HeaderLength + 1 || frame[2] != 0 || frame[3] != 0
                || ((frame[4] << 8) | frame[5]) != frame.Length - HeaderLength + 1)
            {
                return null;
            }
            transactionId = (ushort)((frame[0] << 8) | frame[1]);
            unit = frame[6];
            byte[] pdu = new byte[frame.Length - HeaderLength];
            Array.Copy(frame, HeaderLength, pdu, 0, pdu.Length);
            return pdu;
        }
    }
}
