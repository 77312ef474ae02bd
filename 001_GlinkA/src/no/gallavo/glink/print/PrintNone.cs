/*
 * A Print backend that discards all output: starting always succeeds and stopping does nothing.
 */
namespace no.gallavo.glink.print
{
    public class PrintNone : Print
    {
        public PrintNone()
        {
        }


        #region Public Methods
        public override bool realPrintStart()
        {
            return true;
        }
        public override void realPrintStop()
        {
        }
        public override bool realPrint(int c, int a)
        {
            // Each discarded character still raises the buffer length by one.
            this.bufferLength++;
            return true;
        }

        #endregion
    }
}
