namespace Renci.SshNet.Messages
{
    /// <summary>
    /// Specifies service type.
    /// </summary>
    public enum ServiceName
    {
        /// <summary>
        /// Service name is user authentication.
        /// </summary>
        UserAuthentication,

        /// <summary>
        /// Service name is connection protocol.
        /// </summary>
        Connection
    }
}
