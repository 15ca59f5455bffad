namespace Pelbemex.GarleDor.Hardware.DataFraming
{
    /// <summary>
    /// Puts a Modbus PDU (function and data) into a frame for one unit, and takes it out again.
    /// </summary>
    public abstract class ModbusFraming
    {
        public abstract byte[] Frame(byte unit, byte[] pdu, ushort transactionId);

        /// <summary>
        /// Returns the PDU of a whole, valid frame, or null.
        /// </summary>
        public abstract byte[] Unframe(byte[] frame, out byte unit, out ushort transactionId);
    }
}
