// Stand-in device, not the real hardware: an IPort whose far end is a bus of Modbus RTU slaves,
// each a map of holding registers. It answers read (0x03) and write (0x10) frames by computing
// the reply from the request and the map. Compiled by the tests only.
using Pelbemex.GarleDor.Hardware.DataFraming;
using Pelbemex.GarleDor.Hardware.DataFraming.Requests;
using Pelbemex.GarleDor.Hardware.Filtering;
using Pelbemex.GarleDor.Hardware.Ports;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Pelbemex.GarleDor.Stubs
{
    public class StandInDevice : IPort
    {
        private readonly ModbusRtuFraming framing = new ModbusRtuFraming();
        private readonly Dictionary<byte, Dictionary<ushort, ushort>> slaves = new Dictionary<byte, Dictionary<ushort, ushort>>();
        private bool connected;

        public event EventHandler<FrameReceivedArgs> FrameReceived;
        public event PropertyChangedEventHandler PropertyChanged;

        public Dictionary<string, string> Filters { get; set; } = new Dictionary<string, string>();
        public CompatibliltyFilter CFilter { get; set; }
        public string Name { get; set; } = "Stand-in";
        public string FriendlyName { get; set; }
        public string Details { get; set; }
        public string Id { get; set; }
        public bool IsBusy { get; set; }
        public bool IsConnected { get { return this.connected; } }

        /// <summary>
        /// Frames received, in order.
        /// </summary>
        public List<byte[]> Received { get; } = new List<byte[]>();

        /// <summary>
        /// When set, each reply's last byte is flipped, so its CRC is wrong.
        /// </summary>
        public bool CorruptReplies { get; set; }

        public void SetRegister(byte slave, ushort register, ushort value)
        {
            lock (this.slaves)
            {
                if (!this.slaves.ContainsKey(slave))
                {
                    this.slaves[slave] = new Dictionary<ushort, ushort>();
                }
                this.slaves[slave][register] = value;
            }
        }

        public ushort GetRegister(byte slave, ushort register)
        {
            lock (this.slaves)
            {
                return this.slaves[slave][register];
            }
        }

        public void TransmitBytes(byte[] data, int timeout)
        {
            byte[] reply;
            lock (this.slaves)
            {
                this.Received.Add(data);
                byte unit;
                ushort tid;
                byte[] pdu = this.framing.Unframe(data, out unit, out tid);
                Dictionary<ushort, ushort> map;
                // Unlike a Modbus RTU slave, which never replies to address 0 (broadcast), this
                // stub answers address 0 whenever a register map exists for it.
                if (pdu == null || pdu.Length < 5 || !this.slaves.TryGetValue(unit, out map))
                {
                    return;
                }
                ushort start = (ushort)((pdu[1] << 8) | pdu[2]);
                // A Modbus slave answers a read count outside 1 to 125 with exception 0x03. It
                // does the same for a write count outside 1 to 123, or one that doesn't match the
                // byte count at pdu[5]. This stub neither checks these nor raises the exception.
                ushort count = (ushort)((pdu[3] << 8) | pdu[4]);
                byte[] answer;
                if (pdu[0] == Request.ReadHoldingRegisters)
                {
                    answer = new byte[2 + 2 * count];
                    answer[0] = Request.ReadHoldingRegisters;
                    answer[1] = (byte)(2 * count);
                    for (int i = 0; i < count; i++)
                    {
                        ushort v;
                        if (!map.TryGetValue((ushort)(start + i), out v))
                        {
                            answer = new byte[] { 0x83, 0x02 };
                            break;
                        }
                        answer[2 + 2 * i] = (byte)(v >> 8);
                        answer[3 + 2 * i] = (byte)v;
                    }
                }
                else if (pdu[0] == Request.WriteMultipleRegisters)
                {
                    for (int i = 0; i < count; i++)
                    {
                        map[(ushort)(start + i)] = (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]);
                    }
                    answer = new byte[5];
                    Array.Copy(pdu, answer, 5);
                }
                else
                {
                    answer = new byte[] { (byte)(pdu[0] | 0x80), 0x01 };
                }
                reply = this.framing.Frame(unit, answer, 0);
                if (this.CorruptReplies)
                {
                    reply[reply.Length - 1] ^= 0xFF;
                }
            }
            this.FrameReceived?.Invoke(this, new FrameReceivedArgs(reply));
        }

        public void Init()
        {
            this.connected = true;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnected"));
        }

        public void Reconnect()
        {
            this.Init();
        }

        public void Disconnect()
        {
            this.connected = false;
        }
    }
}
