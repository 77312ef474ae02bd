namespace Renci.SshNet
{
    /// <summary>
    /// Enumeration of supported proxy types.
    /// </summary>
    public enum ProxyTypes
    {
        /// <summary>
        /// No proxy.
        /// </summary>
        None,

        /// <summary>
        /// SOCKS v4 proxy.
        /// </summary>
        Socks4,

        /// <summary>
        /// SOCKS v5 proxy.
        /// </summary>
        Socks5,

        /// <summary>
        /// HTTP tunnel proxy.
        /// </summary>
        Http
    }

    /// <summary>
    /// Specifies authentication result.
    /// </summary>
    public enum AuthenticationResult : int
    {
        /// <summary>
        /// Authentication within the current context was successful.
        /// </summary>
        Success,

        /// <summary>
        /// Authentication with next method was required.
        /// </summary>
        PartialSuccess,

        /// <summary>
        /// Authentication within the current context was not successful.
        /// </summary>
        Failure
    }
}
