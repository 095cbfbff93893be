namespace NastavitveZaTS
{
    /// <summary>
    /// RCODE of a DNS reply (RFC 1035 4.1.1, RFC 2136)
    /// </summary>
    public enum DNSErrorCode
    {
        /// <summary>
        /// Values equal the RCODE numbers of the cited RFCs, so renumbering breaks that match.
        /// </summary>
        NoError = 0,
        FormatError = 1,
        ServerFailure = 2,
        NameError = 3,
        NotImplemented = 4,
        Refused = 5,
        YXDomain = 6,
        YXRRSet = 7,
        NXRRSet = 8,
        NotAuth = 9
    }
}
