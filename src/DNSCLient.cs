using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace NastavitveZaTS
{
    /// <summary>
    /// Basic, but partial DNS resolver.
    /// This was the quickest way to check what is the IP address from the current message, it uses UDP
    /// </summary>
    public class DNSCLient
    {
        public DNSCLient() { }

        private const int ACCEPTABLE_UI_BLOCKING_TIME = 2500;
        private const int MAX_UI_BLOCKING_TIME        = 8000;

        private IPEndPoint m_bind = null;

        private const int HEADERSIZE = 12;
        private const int Q_TYPE_LEN = 2;
        private const int Q_CLASS_LEN = 2;

        private ushort m_id = 0;
        private int m_last_error;

        private Dictionary<string, DNSIpAddress> m_cache = new Dictionary<string, DNSIpAddress>();
        private IPAddress m_dns_server = IPAddress.None;

        private UdpClient m_UdpClient;

        private ASCIIEncoding m_asciienc = new ASCIIEncoding();

        byte[] m_hdr = new byte[] {
              0x00, 0x00 //message id is 0
            , 0x01, 0x00 //standard recursive query
            , 0x00, 0x01 //1 question
            , 0x00, 0x00 //0 answers
            , 0x00, 0x00 //0 authority
            , 0x00, 0x00 //0 additional records
        };

        /// <summary>
        /// The DNS server used for the last query
        /// </summary>
        public IPAddress DNSServer
        {
            get { return m_dns_server; }
            set { m_dns_server = value; }
        }

        public void Close()
        {
            if (m_UdpClient != null)
            {
                try
                {
                    m_UdpClient.Close();
                }
                catch
                { }
            }
            m_UdpClient = null;
        }

        /// <summary>
        /// Retuns last error as string
        /// </summary>
        /// <returns></returns>
        public String GetLastError()
        {
            if (m_last_error == 100)
                return "DNS Error: Receive";

            if (m_last_error == 101)
                return "DNS Error: Connect/Send";

            if (m_last_error >= 10)
                return "DNS Error.";

            return "DNS Error: " + (DNSErrorCode)m_last_error;	//enum as string	
        }

        /// <summary>
        /// Resolves the hosstname into an IP Adrees
        /// </summary>
        /// <param name="host"> The host name to resolve</param>
        /// <param name="dns_server">The DNS servers that answers the question</param>
        /// <returns>IPAdress</returns>
        public IPAddress Resolve(String host, IPAddress dns_server, IPEndPoint bind_to)
        {
            m_bind = bind_to;

            if (m_UdpClient == null)
            {
                if (m_bind.Address != IPAddress.Any)
                {
                    m_UdpClient = new UdpClient(m_bind);
                }
                else
                    m_UdpClient = new UdpClient();  //bind to system default

                m_UdpClient.Client.ReceiveTimeout = ACCEPTABLE_UI_BLOCKING_TIME;
                m_UdpClient.Client.SendTimeout = ACCEPTABLE_UI_BLOCKING_TIME/4;
            }

            if (host.Length > 250) //name is too long
                return IPAddress.None;

            if (HasNonASCIIChars(host)) //Punny code!
                return IPAddress.None;

            DateTime time = DateTime.Now;

            m_dns_server = dns_server;  

            Random rand = new Random();
            m_id = (ushort)rand.Next(0, 65535);

            if (m_cache.ContainsKey(host))
            {
                DNSIpAddress address = m_cache[host];
                if (DateTime.Compare(time, address.Expiration) < 0)	//in cache, we know the answer !
                    return address.IP;
                else
                {
                    DNSIpAddress tmp = getFromServer(host, dns_server);
                    m_cache[host].Expiration = tmp.Expiration;
                    if (tmp.IP != IPAddress.None)
                        m_cache[host].IP = tmp.IP;
                    return m_cache[host].IP;
                }
            }

            DNSIpAddress answer = getFromServer(host, dns_server);
            if (answer.IP != IPAddress.None)
                m_cache.Add(host, answer);

            return answer.IP;
        }

        private DNSIpAddress getFromServer(String host, IPAddress dns_server)
        {
            Byte[] id_bytes = BitConverter.GetBytes(m_id);
            if (BitConverter.IsLittleEndian)
            {
                m_hdr[0] = id_bytes[1];
                m_hdr[1] = id_bytes[0];
            }
            else
            {
                m_hdr[0] = id_bytes[0];
                m_hdr[1] = id_bytes[1];
            }
            m_id++;

            String[] arr = host.Split(new char[] { '.' });

            byte[] msg = new byte[HEADERSIZE + host.Length + 2 + Q_TYPE_LEN + Q_CLASS_LEN];

            Array.Copy(m_hdr, 0, msg, 0, HEADERSIZE);

            //start setting the question
            int index = HEADERSIZE;

            foreach (String str in arr)
            {
                byte[] bytes = m_asciienc.GetBytes(str);
                msg[index] = (byte)bytes.Length;
                index++;
                Array.Copy(bytes, 0, msg, index, bytes.Length);
                index += bytes.Length;
            }

            msg[index] = 0x00;              	//end of name
            msg[index + 1] = 0x00; msg[index + 2] = 0x01;		//question type is record 'A', we want IPv4
            msg[index + 3] = 0x00; msg[index + 4] = 0x01;		//class is 'IN'

            try
            {
                m_UdpClient.Connect(dns_server, 53);
                m_UdpClient.Send(msg, msg.Length);
            }
            catch
            {
                m_last_error = 101;
                m_UdpClient.Close();
                m_UdpClient = null;
                return new DNSIpAddress(IPAddress.None, DateTime.MinValue);
            }

            IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
            byte[] data = null;
            try
            {
                data = m_UdpClient.Receive(ref ep);
                return parseResponse(data, host, (ushort)(m_id - 1));  //the id that was sent, m_id is already the next one
            }
            catch
            {
                m_last_error = 100;
                m_UdpClient.Close();
                m_UdpClient = null;
                return new DNSIpAddress(IPAddress.None, DateTime.MinValue);
            }
        }

        private DNSIpAddress parseResponse(byte[] msg, string question, ushort id)
        {
            IPAddress a = IPAddress.None;
            DNSHeader hdr = new DNSHeader();
            parseHeader(msg, hdr);
            if (hdr.id != id) //not the answer to our query
                throw new ProtocolViolationException("DNS answer ID does not match the query");
            DNSIpAddress address = new DNSIpAddress(a, DateTime.MinValue);

            if (hdr.rcode != 0) //server reported an error
            {
                m_last_error = hdr.rcode;
                return address;
            }

            int start = HEADERSIZE;
            int matching_request_index = 0;

            for (int i = 0; i < hdr.questions; i++)
            {
                string name = parseName(msg, ref start, msg.Length);	        //domain name in first
                ushort type = (ushort)((msg[start] << 8) | msg[start + 1]);
                ushort qclass = (ushort)((msg[start + 2] << 8) | msg[start + 3]);
                start += Q_TYPE_LEN + Q_CLASS_LEN;

                if (name == question && type == 1 && qclass == 1)	//basically we only accept A records
                {
                    matching_request_index = i;
                }
            }

            //one or more answes
            for (int i = 0; i < hdr.anwsers; i++)
            {
                string name = parseName(msg, ref start, msg.Length);
                ushort type = (ushort)((msg[start] << 8) | msg[start + 1]);
                ushort qclass = (ushort)((msg[start + 2] << 8) | msg[start + 3]);
                uint ttl = (((uint)msg[start + 4]) << 24) | (((uint)msg[start + 5]) << 16) | (((uint)msg[start + 6]) << 8) | ((uint)msg[start + 7]);
                ushort datalen = (ushort)((msg[start + 8] << 8) | msg[start + 9]);

                if (type == 1 && qclass == 1 && address.IP == IPAddress.None)	//first A and class = IN
                {
                    IPAddress.TryParse(ParseRData(msg, start + 10, datalen), out a);
                    address.Expiration = DateTime.Now.AddSeconds(ttl);
                    address.IP = a;
                }
                start += 10 + datalen;
            }
            return address;
        }


        private void parseHeader(Byte[] msg, DNSHeader hdr)
        {
            hdr.id = (ushort)(((msg[0] & 0xFF) << 8) | msg[1]);
            hdr.opcode = (Byte)((msg[2] & 0x60) >> 6);
            hdr.authorotive = Convert.ToBoolean((msg[2] & 0x04) >> 2);
            hdr.truncated = Convert.ToBoolean((msg[2] & 0x02) >> 1);
            hdr.recursion_desired = (Byte)(msg[2] & 0x01);
            hdr.recursion_available = Convert.ToBoolean((msg[3] & 0x80) >> 7);
            hdr.z = (Byte)((msg[3] & 0x70) >> 4);
            hdr.rcode = (Byte)(msg[3] & 0x0F);
            hdr.questions = (ushort)(((msg[4] & 0xFF) << 8) | msg[5]);
            hdr.anwsers = (ushort)(((msg[6] & 0xFF) << 8) | msg[7]);
        }

        private String parseName(Byte[] msg, ref int start, int max_len)
        {
            String name = "";

            while (start < max_len)
            {
                Byte length_byte = msg[start];
                bool is_ptr = false;
                if (msg[start] == 0x00)
                {
                    start++;
                    break;
                }

                name += ParseLabel(msg, ref start, length_byte, out is_ptr) + ".";
                if (is_ptr)
                    break;
            }

            return name.TrimEnd(new char[] { '.' });
        }

        private String ParseLabel(Byte[] msg, ref int start, int size, out Boolean is_ptr)
        {
            String retVal = "";
            if (isPointer(msg[start]))
            {
                int offset = getPtrOffset(msg, start);
                if (offset >= start) //a pointer points back, else it could loop
                    throw new ProtocolViolationException("DNS name pointer does not point back");
                retVal = parseName(msg, ref offset, msg.Length); //nomatter if it's ref, the value is discardded
                start += 2; //pointer is two characters
                is_ptr = true;
            }
            else
            {
                retVal = Encoding.ASCII.GetString(msg, start + 1, size);
                start += size + 1;
                is_ptr = false;
            }
            return retVal;
        }

        private String ParseRData(Byte[] msg, int start, int rlen)
        {
            if (rlen != 4) //we accept only IPv4 addresses
                return "";

            return msg[start].ToString() + "." + msg[start + 1].ToString() + "." + msg[start + 2].ToString() + "." + msg[start + 3].ToString();
        }


        /// <summary>
        /// Checks if the current length byte is actually a pointer
        /// </summary>
        /// <param name="length_byte"></param>
        /// <returns></returns>
        private Boolean isPointer(Byte length_byte)
        {
            //length has fist two bits 11
            if ((length_byte & 0xC0) == 0xC0)
                return true;

            return false;
        }

        /// <summary>
        /// First two bits must be 1
        /// The next 6 bits and the next byte compose the offset
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        private ushort getPtrOffset(Byte[] msg, int start)
        {
            return (ushort)(((msg[start] & 0x3F) << 8) | msg[start + 1]); //remove the 11
        }

        private Boolean HasNonASCIIChars(String str)
        {
            return (Encoding.UTF8.GetByteCount(str) != str.Length);
        }
    }
}
