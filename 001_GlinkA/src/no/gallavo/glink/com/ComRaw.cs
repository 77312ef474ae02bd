/*
 * Passes bytes over the TCP link unchanged, with no protocol layer. Sends go straight to
 * writeBytes, reads fill receiveBuffer from offset 0, and advanced debugging logs each byte as a
 * value from 0 to 255.
 */
namespace no.gallavo.glink.com
{
    public class ComRaw : TCP
    {
        public ComRaw()
        {
        }
        internal override int defaultPort()
        {
            return 22;
        }
        public override void realComSendBuf(byte[] s, int l)
        {
            writeBytes(s, l);
            if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
            {
                for (int i = 0; i < l; i++)
                {
                    glinkMain.debug.commsOutput(s[i] & 0xff);
                }
            }
        }
        public override void fillComBuffer(bool mayBlock)
        {
            // In non-blocking mode, return at once when nothing is waiting, so the caller's poll
            // never waits inside readToBuffer.
            if (!mayBlock && checkDataAvailable() == 0)
            {
                return;
            }

            readToBuffer(0);
            if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
            {
                for (int i = 0; i < receiveWriteIndex; i++)
                {
                    glinkMain.debug.commsInput(receiveBuffer[i] & 0xff);
                }
                glinkMain.debug.flush();
            }
        }
        /// <summary>
        /// Connects first; the com error status is cleared only when the connection reports it is
        /// going.
        /// </summary>
        internal override void onWorkerStart()
        {
            Connect();
            if (isComGoing())
            {
                glinkMain.status.resetComError();
            }
        }
    }
}
