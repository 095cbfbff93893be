/*
 * Holds an IP address together with the DateTime at which it expires.
 */
using System;
using System.Net;

namespace NastavitveZaTS
{
    public class DNSIpAddress
    {
        public IPAddress IP;
        public DateTime Expiration;

        public DNSIpAddress(IPAddress ip, DateTime expiration)
        {
            IP = ip;
            Expiration = expiration;
        }
    }
}
