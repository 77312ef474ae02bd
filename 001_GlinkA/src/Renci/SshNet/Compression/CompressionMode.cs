namespace Renci.SshNet.Compression
{
    /// <summary>
    /// Specifies compression mode.
    /// </summary>
    public enum CompressionMode
    {
        /// <summary>
        /// Specifies compression mode that compress buffered data.
        /// </summary>
        Compress,

        /// <summary>
        /// Specifies compression mode that decompress buffered data.
        /// </summary>
        Decompress
    }
}
