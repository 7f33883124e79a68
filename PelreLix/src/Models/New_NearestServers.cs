/*
 * Describes a nearest-server entry within a server group. Apart from id, is_trial, active and
 * is_favourited, every field is a string initialised to empty, including numeric-looking ones such
 * as Port, latitude and threshold, so callers must parse them, and unset values read as empty, not
 * null.
 */
namespace PelreLix.Models
{
    public class New_NearestServers
    {
        public int id;
        public bool is_trial;
        public bool active;
        public string Parent_id = "";
        public string Server_detail_id = "";
        public string Continent = "";
        public string Country = "";
        public string Country_sort = "";
        public string State = "";
        public string City = "";
        public string iso_code = "";
        public string latitude = "";
        public string longitude = "";
        public string address = "";
        public string name = "";
        public string dns = "";
        public string Protocol = "";
        public string Port = "";
        public string key = "";
        public string remote_id = "";
        public string ip_address = "";
        public string url = "";
        public string office = "";
        public string mgmt = "";
        public string is_pro = "";
        public string it = "";
        public string design = "";
        public string is_deleted = "";
        public string is_vps = "";
        public string threshold = "";
        public string active_connections = "";
        public string dvpn = "";
        public string streaming = "";
        /// <summary>
        /// is_fav is a string kept apart from the bool is_favourited below, and nothing here keeps
        /// the two in step.
        /// </summary>
        public string is_fav = "";
        public bool is_favourited;
        public string server_name = "";
    }
}
