using System;
using System.Collections.Generic;

namespace RalmeMex
{
    /// <summary>
    /// Location of a visitor's IP address as the server sends it: a '|'-separated list of
    /// country code, country name, region code, region name, city, latitude and longitude.
    /// </summary>
    public class IPData
    {
        public string IP;
        public string CountryCode;
        public string CountryName;
        public string RegionCode;
        public string RegionName;
        public string City;
        public string Latitude;
        public string Longitude;

        /// <summary>"latitude,longitude", or "" when either is missing.</summary>
        public string Location
        {
            get { return string.IsNullOrEmpty(Latitude) || string.IsNullOrEmpty(Longitude) ? "" : Latitude + "," + Longitude; }
        }

        static Dictionary<string, IPData> cache = new Dictionary<string, IPData>();

        /// <summary>The last data parsed for this address, or null.</summary>
        public static IPData GetCache(string ip)
        {
            if (string.IsNullOrEmpty(ip)) return null;
            lock (cache)
            {
                IPData data;
                return cache.TryGetValue(ip, out data) ? data : null;
            }
        }

        /// <summary>
        /// Empty text gives null. Missing trailing parts stay null; the result is cached by ip.
        /// </summary>
        public static IPData Parse(string str, string ip)
        {
            if (string.IsNullOrEmpty(str)) return null;
            string[] parts = str.Split('|');
            Array.Resize(ref parts, Math.Max(parts.Length, 7));
            IPData data = new IPData()
            {
                IP = ip,
                CountryCode = parts[0],
                CountryName = parts[1],
                RegionCode = parts[2],
                RegionName = parts[3],
                City = parts[4],
                Latitude = parts[5],
                Longitude = parts[6],
            };
            if (!string.IsNullOrEmpty(ip))
            {
                lock (cache) cache[ip] = data;
            }
            return data;
        }
    }
}
