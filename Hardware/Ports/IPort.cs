using Pelbemex.GarleDor.Hardware.Filtering;
using System;

namespace Pelbemex.GarleDor.Hardware.Ports
{
    /// <summary>
    /// Ports raise property changes so bound views can follow connection state.
    /// </summary>
    public interface IPort : IListItemFilter, System.ComponentModel.INotifyPropertyChanged
    {
        void TransmitBytes(byte[] data, int timeout);
        /// <summary>
        /// Incoming frames arrive through this event rather than from a read call.
        /// </summary>
        event EventHandler<FrameReceivedArgs> FrameReceived;
        /// <summary>
        /// Defines properites that sensors must have in order for them to be compatible 
        /// with this port
        /// </summary>
        CompatibliltyFilter CFilter { get; set; }
        string Name { get; set; }
        void Reconnect();
        void Init();
        void Disconnect();
        bool IsConnected { get; }
        bool IsBusy { get; set; }
    }
}
