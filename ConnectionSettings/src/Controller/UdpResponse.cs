/*
 * Holds one reply from the UDP search: the raw text and the sender address are set when it is
 * created, and the MAC, firmware and device type are filled in afterwards by the search.
 */
using System;
using System.Net;

namespace ConnectionSettings.Controller {
    public class UdpResponse : IEquatable<UdpResponse>
    {

        public string RawUdpData { get; set; }

        public IPAddress IPAddress { get; set; }

        public string MACAddress { get; set; }

        public string Firmware { get; set; }

        public string DeviceType { get; set; }

        public UdpResponse(string msg, IPAddress ip)
        {
            RawUdpData = msg;
            IPAddress = ip;
            Firmware = "";
            DeviceType = "";

        }
        /// <summary>
        /// Two replies are equal when both text and sender address match; MACAddress, Firmware and
        /// DeviceType are not compared.
        /// </summary>
        public bool Equals(UdpResponse resp)
        {
            
            return resp.RawUdpData.Equals(RawUdpData) && resp.IPAddress.Equals(IPAddress);
        }

        public override string ToString()
        {
            
            return "MAC: " + MACAddress + 
                (Firmware != null ? (" S: " + Firmware) : "");
        }
    }
}
