using System;

namespace Pelbemex.GarleDor.Hardware.Ports
{
    /// <summary>
    /// Carries one whole frame that a port received.
    /// </summary>
    public class FrameReceivedArgs : EventArgs
    {
        public FrameReceivedArgs(byte[] frame)
        {
            this.Frame = frame;
        }

        public byte[] Frame { get; private set; }
    }
}
