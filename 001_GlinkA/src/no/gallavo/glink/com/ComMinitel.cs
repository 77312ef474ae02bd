/*
 * Raw connection whose default port is 513 rather than 22.
 */
namespace no.gallavo.glink.com
{
    public class ComMinitel : ComRaw
    {
        public ComMinitel()
        {
        }
        internal override int defaultPort()
        {
            return 513;
        }
    }
}
