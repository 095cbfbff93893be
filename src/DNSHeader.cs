/*
 * Holds the decoded fields of a DNS response header, which the client's parseHeader fills from its
 * first eight bytes.
 */
namespace NastavitveZaTS
{
    public class DNSHeader
    {
        public ushort id;
        public bool query;
        public byte opcode;
        public bool authorotive;
        public bool truncated;
        public byte recursion_desired;
        public bool recursion_available;
        public byte z;
        /// <summary>
        /// Nonzero means the server reported an error, which the client keeps as its last error.
        /// </summary>
        public byte rcode;
        public ushort questions;
        public ushort anwsers;
    }
}
