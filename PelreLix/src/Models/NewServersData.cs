/*
 * Carries a server-list response: status, message, protocol lists, grouped servers, and wg and
 * product objects that start non-null.
 */
using System;

namespace PelreLix.Models
{
    [Serializable]
    public class NewServersData
    {
        public bool status;
        public string message;
        public string[] enabled_protocols;
        public string[] available_protocols;
        public New_ParentServers[] data;
        public New_WG wg = new New_WG();
        public New_Product product = new New_Product();
    }
}
