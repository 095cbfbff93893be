/*
 * Plain data holders for the outcome of a DHCP exchange: transaction ids, assigned address and
 * netmask, routes, DNS servers and server identity, with each route given as gateway, destination
 * and prefix length.
 */
using System.Collections.Generic;
using System.Net;

namespace NastavitveZaTS
{
    public class DHCPresult
    {
        public int xid_sent;
        public int xid_rcvd;
        public IPAddress assigned_ip = IPAddress.None;
        public IPAddress assigned_netmask = IPAddress.Any;
        public List<ClasslessRoute> routes = new List<ClasslessRoute>();
        public List<IPAddress> dns_servers = new List<IPAddress>();
        public string server_id = "";
        public IPAddress server_identifier = IPAddress.None;
        public DHCPType type = DHCPType.Decline;
    }

    public class ClasslessRoute
    {
       public System.Net.IPAddress route_gateway = IPAddress.None;
       public System.Net.IPAddress route_dest = IPAddress.None;
       /// <summary>
       /// Prefix length in bits; the default 32 covers a single host.
       /// </summary>
       public int route_cidr_num = 32;

        public ClasslessRoute(System.Net.IPAddress gw, System.Net.IPAddress dest, int mask_cidr)
         {
            route_gateway = gw;
            route_dest = dest;
            route_cidr_num = mask_cidr;
         }
    }
}
