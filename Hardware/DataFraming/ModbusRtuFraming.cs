/*
 * Builds and checks Modbus RTU frames. Frame writes the unit, then the PDU, then the CRC of both.
 * Unframe computes the CRC over every byte except the last two and returns the bytes between the
 * address and the CRC. RTU has no transaction id, so Frame ignores it and Unframe returns 0.
 */
using System;

namespace Pelbemex.GarleDor.Hardware.DataFraming
{
    /// <summary>
    /// Modbus RTU: address, function, data and CRC16, low byte first.
    /// </summary>
    public class ModbusRtuFraming : ModbusFraming
    {
        public override byte[] Frame(byte unit, byte[] pdu, ushort transactionId)
        {
            // One address byte plus two CRC bytes, so a 5-byte read PDU gives an 8-byte frame.
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = unit;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)(crc & 0xFF);
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }

        public override byte[] Unframe(byte[] frame, out byte unit, out ushort transactionId)
        {
            unit = 0;
            transactionId = 0;
            // Four bytes is the smallest frame: address, function code and two CRC bytes.
            if (frame == null || frame.Length < 4)
            {
                return null;
            }
            ushort crc = Crc16(frame, frame.Length - 2);
            if (frame[frame.Length - 2] != (byte)(crc & 0xFF) || frame[frame.Length - 1] != (byte)(crc >> 8))
            {
                return null;
            }
            unit = frame[0];
            byte[] pdu = new byte[frame.Length - 3];
            Array.Copy(frame, 1, pdu, 0, pdu.Length);
            return pdu;
        }

        /// <summary>
        /// This is the standard Modbus CRC-16: it starts at 0xFFFF and uses the reflected
        /// polynomial 0xA001. The length argument lets callers leave out the trailing CRC bytes.
        /// </summary>
        public static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
