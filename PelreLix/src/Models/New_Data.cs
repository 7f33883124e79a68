/*
 * Gathers account-level data: server groups, fastest servers, protocol lists, subscription flag,
 * geolocation, token, user info, product and WG details.
 */
namespace PelreLix.Models
{
    public class New_Data
    {
        public New_ParentServers[] servers;
        public New_FastestServers[] fastestservers;
        public int id;
        public bool Subscription;
        public string[] enabled_protocols;
        public string[] available_protocols;
        public New_GeoLocation geolocation = new New_GeoLocation();
        /// <summary>
        /// token starts as an empty string, so an unset token reads as empty rather than null.
        /// </summary>
        public string token = "";
        public New_UserInfo userinfo = new New_UserInfo();
        public New_Product product = new New_Product();
        public New_WG WG = new New_WG();
    }
}
