/*
 * Holds a location lookup result: IP address, country, region and city names and codes, continent,
 * postal code, and latitude and longitude as doubles.
 */
using System;

namespace PelreLix.Models
{
    public class New_GeoLocation
    {
        public string ipAddress;
        public string Country;
        public string City;
        public string Region;
        public double latitude;
        public double longitude;
        public string CountryCode;
        public string Zip;
        public string ContinentName;
        public string ContinentCode;
        public string RegionName;
        public string RegionCode;
        public string Version;
    }
}
