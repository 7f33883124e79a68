/*
 * Groups servers and nearest servers under a heading whose display name remaps one value.
 */
using System;

namespace PelreLix.Models
{
    [Serializable]
    public class New_ParentServers
    {
        public string Name;
        public New_Servers[] servers;
        public New_NearestServers[] nearestservers;

        /// <summary>
        /// A stored Name of "Servers" reads back as "Countries"; any other value, including null,
        /// is returned as is.
        /// </summary>
        public string name {
            get
            {
                return Name == "Servers" ? "Countries" : Name;
            }
            set
            {
                Name = value;
            }
        }
    }
}
