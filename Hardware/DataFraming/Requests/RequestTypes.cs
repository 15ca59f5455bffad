/*
 * Defines request kinds as distinct bit values, so several can be combined with bitwise OR.
 */
using System;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.DataFraming.Requests
{
    [Serializable]
    [DataContract(Namespace = "http://www.vendor.example/Pelbemex.GarleDor.Hardware.DataFraming.Requests")]
    public enum RequestTypes
    {
        Read = 1,
        Write = 2,
        Command = 4,
        Listen = 8,
        Blind = 16,
        /// <summary>
        /// Equals 3, the Read and Write bits set together.
        /// </summary>
        ReadWrite = Read | Write
    }
}
