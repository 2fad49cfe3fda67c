/*
 * Plain settable holder for four strings, Mac, Sn, Uid and Lic; the shorter constructors chain to
 * the four-argument one and fill omitted values with empty strings.
 */
using System;

namespace CanopenTunnel.Model.Serializable
{
    public class LcLicense
	{
        public string Mac { get; set; }
        public string Sn { get; set; }
        public string Uid { get; set; }
        public string Lic { get; set; }

        public LcLicense() : this(string.Empty, string.Empty, string.Empty, string.Empty) { }
        public LcLicense(string mac, string sn, string uid) : this(mac, sn, uid, string.Empty) { }
		/// <summary>
		/// Stores each argument as given, with no null or format check.
		/// </summary>
		public LcLicense(string mac, string sn, string uid, string lic)
		{
			Mac = mac;
			Sn = sn;
			Uid = uid;
			Lic = lic;
		}
	}
}
