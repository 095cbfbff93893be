namespace NastavitveZaTS
{
    /// <summary>
    /// DHCP message type (RFC 2132 option 53)
    /// </summary>
    public enum DHCPType
    {
        Discover = 1,
        /// <summary>
        /// Each value counts up by one, so Offer is 2 and Inform is 8.
        /// </summary>
        Offer,
        Request,
        Decline,
        Ack,
        Nak,
        Release,
        Inform
    }
}
