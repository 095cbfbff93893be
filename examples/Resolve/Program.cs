using System;
using System.Net;
using NastavitveZaTS;

// Resolve DNS_SERVER NAME...: prints each name with its address, or with the error
DNSCLient client = new DNSCLient();
// The first argument is the DNS server; every later argument is a name to resolve.
IPAddress dns_server = IPAddress.Parse(args[0]);
IPEndPoint bind_to = new IPEndPoint(IPAddress.Any, 0);

for (int i = 1; i < args.Length; i++)
{
    IPAddress ip = client.Resolve(args[i], dns_server, bind_to);
    // IPAddress.None marks a failure.
    if (ip == IPAddress.None)
        Console.WriteLine(args[i] + " " + ip + " " + client.GetLastError());
    else
        Console.WriteLine(args[i] + " " + ip);
}
client.Close();
