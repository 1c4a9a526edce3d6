// Stand-in for the SystemCore library's CNetwork and CRegex (the maker's own, not to be had). GetHost
// answers the loopback address: here the stand-in board runs on this machine and fetches its files
// from the TFTP server there.
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace SystemCore
{
    public static class CNetwork
    {
        public static string GetHost(bool ipv6)
        {
            return (ipv6 ? IPAddress.IPv6Loopback : IPAddress.Loopback).ToString();
        }
    }

    public static class CRegex
    {
        private static readonly Regex ipAddress = new Regex(@"^(\d{1,3})\.(\d{1,3})\.(\d{1,3})\.(\d{1,3})$");
        private static readonly Regex macAddress = new Regex(@"^([0-9A-Fa-f]{2})([:-]?)([0-9A-Fa-f]{2})\2([0-9A-Fa-f]{2})\2([0-9A-Fa-f]{2})\2([0-9A-Fa-f]{2})\2([0-9A-Fa-f]{2})$");

        public static string GetValidIPAddress(string value)
        {
            Match match = CRegex.ipAddress.Match(value ?? string.Empty);
            if (!match.Success)
            {
                return null;
            }
            int[] parts = Enumerable.Range(1, 4).Select(i => int.Parse(match.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
            return parts.Any(part => part > 255) ? null : string.Join(".", parts);
        }

        public static string GetValidMacAddress(string value)
        {
            Match match = CRegex.macAddress.Match(value ?? string.Empty);
            if (!match.Success)
            {
                return null;
            }
            return string.Join(":", new[] { 1, 3, 4, 5, 6, 7 }.Select(i => match.Groups[i].Value.ToUpperInvariant()));
        }
    }
}
