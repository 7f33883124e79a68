/*
 * Describes a server for display, with location, address, protocol, an optional port and favourite
 * state. Flag keeps the raw URL, and flag and fav derive local asset paths.
 */
using System;

namespace PelreLix
{
    [Serializable]
    public class Server
    {
        public int id;
        public string continent;
        public string state;
        public string city;
        public string dns;
        public string iso, lt, lg, ip;
        /// <summary>
        /// port is nullable, so a missing port stays null rather than 0.
        /// </summary>
        public int? port;
        public string protocol;
        public string remote_id;
        public bool is_trial, active;
        public string address;
        public string country { get; set; }
        public string name { get; set; }
        private string Flag;
        /// <summary>
        /// Rewrites the remote flags prefix to the Assets/flag folder; Flag has no default, so it
        /// must be set before reading.
        /// </summary>
        public string flag
        {
            get {
                return Flag.Replace("https://dalriren.com/flags/", "/DalriRen;component/Assets/flag/");
            }
            set
            {
                Flag = value;
            }
        }
        public string fav
        {
            get
            {
                return "/DalriRen;component/Assets/" + (is_favourited ? "fav.png" : "nofav.png");
            }
        }

        public bool is_favourited;
        public string ipsec = "";
    }
}
