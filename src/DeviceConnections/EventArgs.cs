/*
 * Defines the payloads DeviceConnection hands to OnErrorConnectingDevice and OnUserVerify
 * subscribers. Each value is set once in the constructor and exposed through getter-only
 * properties, so handlers cannot alter what other handlers see.
 */
using System;

namespace DeviceConnections
{
    public class DeviceConnErrorEventArgs : EventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime dateTime, string error)
        {
            this.IdDevice = idDevice;
            this.Name = name;
            this.Ip = ip;
            this.DateTime = dateTime;
            this.Error = error;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public DateTime DateTime { get; }
        public string Error { get; }
    }

    public class DeviceConnVerifyEventArgs : EventArgs
    {
        /// <summary>
        /// CardNumber and WorkCode are strings, while the log table keeps WorkCode as an int. Code
        /// that copies verify events into log rows must convert WorkCode, which throws if the text
        /// is not numeric.
        /// </summary>
        public DeviceConnVerifyEventArgs(string idDevice, string name, string ip, int enrollNumber, int eventCode, DateTime dateTime, int verifyMode, string cardNumber, string workCode, int inOutMode, int doorNumber)
        {
            this.IdDevice = idDevice;
            this.Name = name;
            this.Ip = ip;
            this.EnrollNumber = enrollNumber;
            this.EventCode = eventCode;
            // The time is stored exactly as passed; this class applies no time-zone or
            // daylight-saving adjustment.
            this.DateTime = dateTime;
            this.VerifyMode = verifyMode;
            this.CardNumber = cardNumber;
            this.WorkCode = workCode;
            this.InOutMode = inOutMode;
            this.DoorNumber = doorNumber;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public int EnrollNumber { get; }
        public int EventCode { get; }
        public DateTime DateTime { get; }
        public int VerifyMode { get; }
        public string CardNumber { get; }
        public string WorkCode { get; }
        public int InOutMode { get; }
        public int DoorNumber { get; }
    }
}
