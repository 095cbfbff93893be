/*
 * Runs DNSCLient.Resolve against the dnsmasq process the Dnsmasq fixture starts once per class,
 * checking answers, rejected names, cached answers and GetLastError text. xUnit builds a new
 * instance for each test, so each test has its own client.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace NastavitveZaTS.Tests
{
    public class DNSCLientTests : IClassFixture<Dnsmasq>
    {
        private static readonly IPAddress DNS_SERVER = IPAddress.Parse("127.0.0.153");   //dnsmasq.conf
        private static readonly IPAddress NO_SERVER = IPAddress.Parse("127.0.0.154");    //nothing listens
        private static readonly IPEndPoint BIND = new IPEndPoint(IPAddress.Any, 0);

        private DNSCLient m_client = new DNSCLient();

        [Fact]
        public void ResolvesNamesToTheirOwnAddresses()
        {
            Assert.Equal(IPAddress.Parse("192.0.2.1"), m_client.Resolve("alpha.example.test", DNS_SERVER, BIND));
            Assert.Equal(IPAddress.Parse("192.0.2.2"), m_client.Resolve("beta.example.test", DNS_SERVER, BIND));
            Assert.Equal(IPAddress.Parse("192.0.2.1"), m_client.Resolve("alias.example.test", DNS_SERVER, BIND));   //CNAME first
        }

        [Fact]
        public void RejectsTooLongAndNonASCIINames()
        {
            // A single 240-character label exceeds the 63-octet DNS label limit, even though the
            // whole name is only 253 characters.
            String too_long = new String('a', 240) + ".example.test";
            Assert.Equal(IPAddress.None, m_client.Resolve(too_long, DNS_SERVER, BIND));
            Assert.Equal(IPAddress.None, m_client.Resolve("čšž.example.test", DNS_SERVER, BIND));
        }

        [Fact]
        public void CachedAnswerOutlivesAServerThatDoesNotAnswer()
        {
            IPAddress expected = IPAddress.Parse("192.0.2.3");  //TTL of 1 s
            Assert.Equal(expected, m_client.Resolve("short.example.test", DNS_SERVER, BIND));
            // The unresponsive server still yields the address, so the first answer must be kept
            // by the client.
            Assert.Equal(expected, m_client.Resolve("short.example.test", NO_SERVER, BIND));

            Thread.Sleep(1100);
            // Even 1.1 s later, past the 1 s TTL, the stale entry is returned while no server
            // answers.
            Assert.Equal(expected, m_client.Resolve("short.example.test", NO_SERVER, BIND));

            String hosts = Path.Combine(Dnsmasq.HOSTS_DIR, "moved");   //TTL of 1 s, local-ttl
            File.WriteAllText(hosts, "192.0.2.4 moved.example.test\n");
            // Gives dnsmasq time to read the new hosts file before querying.
            Thread.Sleep(100);
            Assert.Equal(IPAddress.Parse("192.0.2.4"), m_client.Resolve("moved.example.test", DNS_SERVER, BIND));

            File.WriteAllText(hosts, "192.0.2.5 moved.example.test\n");
            Thread.Sleep(1100);
            // With the server reachable after the TTL, the new address must replace the old one,
            // and the repeat call checks the replacement stays.
            Assert.Equal(IPAddress.Parse("192.0.2.5"), m_client.Resolve("moved.example.test", DNS_SERVER, BIND));
            Assert.Equal(IPAddress.Parse("192.0.2.5"), m_client.Resolve("moved.example.test", DNS_SERVER, BIND));
        }

        [Fact]
        public void ResolvesANameWithSeveralAddresses()
        {
            String[] expected = { "192.0.2.11", "192.0.2.12", "192.0.2.13" };
            // Any of the three addresses is accepted, since their order in the answer may vary.
            Assert.Contains(m_client.Resolve("multi.example.test", DNS_SERVER, BIND).ToString(), expected);
        }

        [Fact]
        public void LastErrorTellsWhyResolveFailed()
        {
            Assert.Equal(IPAddress.None, m_client.Resolve("missing.example.test", DNS_SERVER, BIND));
            Assert.Equal("DNS Error: NameError", m_client.GetLastError());

            Assert.Equal(IPAddress.None, m_client.Resolve("alpha.example.test", NO_SERVER, BIND));
            Assert.Equal("DNS Error: Receive", m_client.GetLastError());

            Assert.Equal(IPAddress.None, m_client.Resolve("alpha.example.test", IPAddress.IPv6Loopback, BIND));
            // An IPv6 server with the IPv4 local endpoint BIND is expected to fail before any
            // receive.
            Assert.Equal("DNS Error: Connect/Send", m_client.GetLastError());
        }
    }
}
