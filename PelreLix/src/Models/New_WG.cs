/*
 * Holds a key and ip pair, both defaulting to empty strings.
 */
using System;

namespace PelreLix.Models
{
    [Serializable]
    public class New_WG
    {
        public string key = "";
        public string ip = "";
    }
}
