/*
 * Describes one selectable server for UI binding: location, address, protocol and port, plus
 * favourite and connection state. Derived properties turn the raw flag URL, is_favourited and
 * isConnected into an image path, an icon path and a button label.
 */
using System;

namespace PelreLix.Models
{
    [Serializable]
    public class New_Servers
    {
        public int id;
        public string continent;
        public string state;
        public string city;
        public bool is_fav;
        public string country { get; set; }
        public string name { get; set; }
        public string dns;
        public string iso;
        public int country_sort;
        public string lt, lg, ip;
        public string server_name { get; set; }
        public string address;
        public string protocol { get; set; }
        public int port;
        public string ipsec;
        public string remote_id;
        public bool is_trial;
        public bool active;
        private string Flag;
        public bool is_favourited;
        public string wg_key;
        /// <summary>
        /// When enable is 0, which is also its default, the flag resolves to the GreyFlags folder
        /// with a gray_ prefix, so a value ending in flags/fr.png reads back as
        /// GreyFlags/gray_fr.png. Any other enable value uses the normal flag folder. Flag has no
        /// initial value and must be set before this is read.
        /// </summary>
        public string flag
        {
            get {
                return enable == 0 ? Flag.Replace("https://dalriren.com/flags/", "/DalriRen;component/Assets/GreyFlags/gray_") : Flag.Replace("https://dalriren.com/flags/", "/DalriRen;component/Assets/flag/");
            }
            set
            {
                Flag = value;
            }
        }
        /// <summary>
        /// Picks the favourite or unfavourite icon path from is_favourited.
        /// </summary>
        public string favSrc
        {
            get
            {
                return is_favourited ? "/Assets/new-favourite.png" : "/Assets/new-unfavourite.png";
            }
        }
        public int connection_count { get; set; }

        public bool isConnected;
        /// <summary>
        /// The label follows isConnected: false gives Connect, true gives Connected.
        /// </summary>
        public string connect
        {
            get
            {
                return isConnected == false ? "Connect" : "Connected";
            }
        }
        public int enable { get; set; }
        public string streaming { set; get; }
        public string dvpn { set; get; }
    }
}
