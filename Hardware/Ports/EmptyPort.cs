/*
 * Stands in as the port of an interface with none chosen: every method does nothing, IsConnected
 * is always false and its events keep no handlers.
 */
using Pelbemex.GarleDor.Hardware.Filtering;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Ports
{
    /// <summary>
    /// "None": the port of an interface that has no port chosen. It sends nothing and is never
    /// connected.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Ports")]
    public class EmptyPort : IPort
    {
        public EmptyPort()
        {
            // Name is its only data member, and "None" is what an unset Port shows.
            this.Name = "None";
        }

        /// <summary>
        /// Handlers are dropped, so Exchange on this port sends nothing and returns null after its
        /// full timeout.
        /// </summary>
        public event EventHandler<FrameReceivedArgs> FrameReceived { add { } remove { } }

        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public Dictionary<string, string> Filters { get; set; } = new Dictionary<string, string>();
        public CompatibliltyFilter CFilter { get; set; }
        [DataMember]
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string Details { get; set; }
        public string Id { get; set; }
        public bool IsConnected { get { return false; } }
        public bool IsBusy { get; set; }

        public void TransmitBytes(byte[] data, int timeout)
        {
        }

        public void Reconnect()
        {
        }

        public void Init()
        {
        }

        public void Disconnect()
        {
        }
    }
}
