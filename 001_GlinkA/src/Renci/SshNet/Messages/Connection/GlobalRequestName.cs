namespace Renci.SshNet.Messages.Connection
{
    /// <summary>
    /// Specifies type of a global request.
    /// </summary>
    public enum GlobalRequestName
    {
        /// <summary>
        /// Port forwarding request was made.
        /// </summary>
        TcpIpForward,

        /// <summary>
        /// Port forwarding cancellation request was made.
        /// </summary>
        CancelTcpIpForward,
    }
}
