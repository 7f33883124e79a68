/*
 * Describes one fastest-server entry with location, address, protocol and port fields. The flag
 * property keeps the raw URL in Flag and rewrites it to a local asset path when read.
 */
using System;

namespace PelreLix.Models
{
    public class New_FastestServers
    {
        public int id;
        public bool is_trial;
        public bool active;
        public string country { get; set; }
        public string name { get; set; }
        public string protocol { get; set; }
        public int port;
        public string Flag = "";
        /// <summary>
        /// The getter maps the remote flags prefix to the Assets/flag folder, so a value ending in
        /// flags/de.png reads back ending in Assets/flag/de.png; a value without the prefix passes
        /// through unchanged.
        /// </summary>
        public string flag
        {
            get
            {
                return Flag.Replace("https://dalriren.com/flags/", "/DalriRen;component/Assets/flag/");
            }
            set
            {
                Flag = value;
            }
        }
        public string continent = "";
        public string state = "";
        public string city = "";

        public string dns = "";
        public string iso = "", lt = "", lg = "", ip = "";
        public string address = "";

        public string ipsec = "";
        public string remote_id = "";
        public bool is_favourited;
    }
}
