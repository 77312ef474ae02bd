/*
 * Do-nothing connection: initMain allocates a one-byte send buffer and marks it running, and
 * sending and receiving are empty.
 */
namespace no.gallavo.glink.com
{
    public class ComNone : Com
    {
        public ComNone()
        {
        }
        public override void initMain()
        {
            sendBuffer = new byte[1];
            SetComGoing(true);
        }
        public override void realComSendBuf(byte[] s, int l)
        {
        }
        public override void fillComBuffer(bool mayBlock)
        {
        }
    }
}
