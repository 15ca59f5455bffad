/*
 * Builds the PDU for a read or a write of holding registers and checks the reply against it. Read
 * and Write set the type, the start register and the count. ToPdu puts these big-endian after the
 * function code. ParseReply accepts only a reply whose function code, addresses and lengths agree
 * with this request, then decodes its register values.
 */
namespace Pelbemex.GarleDor.Hardware.DataFraming.Requests
{
    /// <summary>
    /// One Modbus request: 0x03 reads holding registers, 0x10 writes them.
    /// </summary>
    public class Request
    {
        public const byte ReadHoldingRegisters = 0x03;
        public const byte WriteMultipleRegisters = 0x10;

        public RequestTypes Type { get; set; }
        public ushort Register { get; set; }
        public ushort Count { get; set; }
        public ushort[] Values { get; set; }

        public static Request Read(ushort register, ushort count)
        {
            return new Request { Type = RequestTypes.Read, Register = register, Count = count };
        }

        public static Request Write(ushort register, ushort[] values)
        {
            // Count is taken from the array's length, so ToPdu writes exactly the values given.
            // Values must not be null.
            return new Request { Type = RequestTypes.Write, Register = register, Count = (ushort)values.Length, Values = values };
        }

        public byte[] ToPdu()
        {
            byte[] pdu;
            if (this.Type == RequestTypes.Write)
            {
                // Function code, register, count and byte count take 6 bytes, then two bytes per
                // value. Writing 2 registers gives a 10-byte PDU with a byte count of 4.
                pdu = new byte[6 + 2 * this.Count];
                pdu[0] = WriteMultipleRegisters;
                pdu[5] = (byte)(2 * this.Count);
                for (int i = 0; i < this.Count; i++)
                {
                    pdu[6 + 2 * i] = (byte)(this.Values[i] >> 8);
                    pdu[7 + 2 * i] = (byte)this.Values[i];
                }
            }
            else
            {
                // A read is the function code, the start register and the count, 5 bytes in all.
                pdu = new byte[5];
                pdu[0] = ReadHoldingRegisters;
            }
            pdu[1] = (byte)(this.Register >> 8);
            pdu[2] = (byte)this.Register;
            pdu[3] = (byte)(this.Count >> 8);
            pdu[4] = (byte)this.Count;
            return pdu;
        }

        /// <summary>
        /// Checks a reply PDU against this request. A read returns its registers, a write an
        /// empty array; an exception reply or a reply that does not match returns null.
        /// </summary>
        public ushort[] ParseReply(byte[] pdu)
        {
            if (pdu == null || pdu.Length < 2)
            {
                return null;
            }
            if (this.Type == RequestTypes.Write)
            {
                // A write reply echoes the function code, the start register and the count, 5
                // bytes in all.
                if (pdu.Length != 5 || pdu[0] != WriteMultipleRegisters
                    || ((pdu[1] << 8) | pdu[2]) != this.Register || ((pdu[3] << 8) | pdu[4]) != this.Count)
                {
                    return null;
                }
                return new ushort[0];
            }
            // A read reply is the function code, a byte count, then two bytes per register.
            // Reading 3 registers expects a byte count of 6 and an 8-byte PDU. An exception reply
            // carries the function code with its high bit set, so it fails the first test.
            if (pdu[0] != ReadHoldingRegisters || pdu[1] != 2 * this.Count || pdu.Length != 2 + pdu[1])
            {
                return null;
            }
            ushort[] registers = new ushort[this.Count];
            for (int i = 0; i < this.Count; i++)
            {
                // Each register is big-endian, so bytes 0x01 0x2C give 300.
                registers[i] = (ushort)((pdu[2 + 2 * i] << 8) | pdu[3 + 2 * i]);
            }
            return registers;
        }
    }
}
