using System;
using no.gallavo.glink;
using no.gallavo.glink.ui;
using Glink.Internal;

namespace no.gallavo.glinkui
{
    public class Scrollback:UIScrollback
    {
        /// <summary>
        /// Backing store for scrollback data
        /// </summary>
        private short[] scrollbackChars;

        /// <summary>
        /// Number of lines the scrollback can hold
        /// </summary>
        private int sbackLines;

        /// <summary>
        /// If the buffer is wrapped then the point in scrollbackChars where the logical start of the scrollback buffer begins.
        /// </summary>
        private int sbackStart;

        /// <summary>
        /// When sbackStart indicates where the start of the buffer is, if this is true then 
        /// the buffer is wrapped around, otherwise the start of the data lies at position 0.
        /// </summary>
        private bool scrollbackWraparound;

        /// <summary>
        /// True once the display and the screen have been attached
        /// </summary>
        private bool attached;

        /// <summary>
        /// Reference to the display to which this scrollback belongs.
        /// </summary>
        private GlinkMain display;

        /// <summary>
        /// The screen whose shadow buffer data is moved into the scrollback
        /// </summary>
        private TerminalScreen screen;

        /// <summary>
        /// If zero or less, scrollback is disabled
        /// </summary>
        private int sbackMaxPages = 5;

        /// <summary>
        /// LIE (line index end) in the scrollbackChars buffer where the scrollback lies. 
        /// -1 means no data in buffer. 
        /// Lines are added to the buffer at sbackEndLine + 1;
        /// </summary>
        private int sbackEndLine = -1;

        private bool sbackFirstNonSpace = true;

        public Scrollback()
        {
        }

        public void clearScrollback()
        {
            sbackLines = 0;
            sbackStart = 0;
            sbackEndLine = -1;
            scrollbackWraparound = false;
            attached = false;
            sbackFirstNonSpace = true;
            scrollbackChars = null;
        }

        internal void Attach(GlinkMain display, TerminalScreen scr)
        {
            this.display = display;
            this.screen = scr;
            attached = true;
        }

        private void bufferCopy(int srcOff, int destY, int length)
        {
            System.Array.Copy(screen.shadowChars, srcOff * Screen.LOGICALXMAX, scrollbackChars,
                destY * Screen.LOGICALXMAX, Screen.LOGICALXMAX * length);
        }

        private bool checkIsEmpty(int sbackLines)
        {
            for (int i = 0; i < sbackLines; i++)
                for (int j = 0; j < screen.logicalXSize; j++)
                    if (screen.shadowChars[i * Screen.LOGICALXMAX + j] != ' ')
                        return false;
            return true;
        }


        public void moveToScrollback(int line, int nLines)
        {

            if (sbackMaxPages <= 0) return;
            if (sbackFirstNonSpace)
            {
                // Skip an initial blank screen
                if (nLines == screen.logicalYSize && checkIsEmpty(nLines))
                { return; }
            }
            sbackFirstNonSpace = false;
            if (scrollbackChars == null)
            {
                sbackMaxPages = display.config.emu.sbackMaxPages;
                if (sbackMaxPages <= 0)
                    return;
                sbackLines = screen.logicalYSize * sbackMaxPages;
                scrollbackChars = new short[Screen.LOGICALXMAX * sbackLines + Screen.LOGICALXMAX];

            }
            // We want to move at most sbackLines to the back, otherwise there
            // will be loss of data. nLines is how many lines we'll move,
            // but if how far back we are (sbackEndLine + nLines) exceeds
            // sbackLines, we need to wraparound.
            if (sbackEndLine + nLines >= sbackLines)
            {
                // Wrap around buffer begins here
                int remainder = sbackLines - (sbackEndLine + 1);
                // Copy chars until the end of the buffer to move
                if (remainder > 0)
                    bufferCopy(line, sbackEndLine + 1, remainder);
                // ...and chars wrapping around to start
                bufferCopy(line + remainder, 0, nLines - remainder);
                sbackEndLine = nLines - remainder - 1;
                scrollbackWraparound = true;
            }
            else
            {
                // nLines can be copied directly from the screen to the buffer
                bufferCopy(line, sbackEndLine + 1, nLines);
                sbackEndLine += nLines;
            }
            // Keep track of wraparound (where the beginning of the buffer lies)
            if (scrollbackWraparound)
                sbackStart = sbackEndLine + 1;
            if (sbackStart >= sbackLines)
                sbackStart = 0;
        }

        /// <summary>
        /// Gets the entire scrollback buffer in a single string. No craft is applied to this (this is
        /// an exact as possible as the raw text. We also write all the text in the current screen
        /// </summary>
        /// <returns></returns>
        public string getScrollbackBuffer()
        {
            int eos = scrollbackWraparound ? sbackLines : sbackEndLine + 1;
            char[] output = new char[(eos + screen.logicalYSize) * (screen.logicalXSize + 1)];
            int ptr = 0; int v;
            for (int i = 0; i < eos; i++)
            {
                int rowPtr = logicalYScrollbackToInternalScrollbackY(i);
                for (int j = 0; j < screen.logicalXSize; j++)
                {
                    v = scrollbackChars[rowPtr * Screen.LOGICALXMAX + j] & 0xffff;
                    if (v != 0xffff)
                        output[ptr++] = (char)v;
                }
                output[ptr++] = '\n';
            }
            for (int i = 0; i < screen.logicalYSize; i++)
            {
                for (int j = 0; j < screen.logicalXSize; j++)
                {
                    v = screen.shadowChars[i * Screen.LOGICALXMAX + j] & 0xffff;
                    if (v != 0xffff)
                        output[ptr++] = (char)v;
                }
                output[ptr++] = '\n';
            }
            return new string(output, 0, ptr);
        }

        /// <summary>
        /// Support for incremental display. Scroll up/down in the text.
        /// </summary>
        public void scrollToLine(int line)
        {

        }
        #region Emulator Interface


        #region Display Support (Logical Scrollback Buffer)

        /// <summary>
        /// Returns the index within the internal scrollback buffer for a given y.
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        private int logicalYScrollbackToInternalScrollbackY(int y)
        {
            int rslt = sbackStart + y;
            if (!scrollbackWraparound && rslt > sbackEndLine)
                return sbackLines;
            if (rslt >= sbackLines)
                rslt -= sbackLines;
            if (rslt > sbackLines)
                return sbackLines;
            return rslt;
        }

        /// <summary>
        /// Returns the line within the screen for a logical y past the scrollback.
        /// </summary>
        /// <param name="screenY"></param>
        /// <returns></returns>
        private int logicalYScreenToScrollback(int screenY)
        {
            int rslt;
            if (scrollbackWraparound)
            {
                rslt = screenY - sbackLines;
                if (rslt < 0)
                    rslt = 0;
                if (rslt > screen.logicalYSize)
                    rslt = screen.logicalYSize;
            }
            else
            {
                rslt = screenY - (sbackEndLine + 1);
                if (rslt < 0)
                    rslt = 0;
                if (rslt > screen.logicalYLast)
                    rslt = screen.logicalYSize;
            }
            return rslt;
        }

        /// <summary>
        /// Returns true if the line lies on the screen, past the scrollback.
        /// </summary>
        /// <param name="lineToCheck"></param>
        /// <returns></returns>
        private bool logicalYIsInScrollback(int lineToCheck)
        {
            if (scrollbackWraparound)
                return lineToCheck >= sbackLines;
            else if (lineToCheck <= sbackEndLine)
                return false;
            else
                return lineToCheck - (sbackEndLine + 1) <= screen.logicalYLast;
        }

        public void moveCharsFromScrollback(int sourceY, int sourceX, short[] dest, int destOffs, int length)
        {
            if (length > 0)
                System.Array.Copy(scrollbackChars, sourceY * Screen.LOGICALXMAX + sourceX,
                    dest, destOffs, length);
        }

        public void moveCharsFromScrollback(int sourceY, int sourceX, short[] dest, int length)
        {
            moveCharsFromScrollback(sourceY, sourceX, dest, 0, length);
        }


        public void moveCharsFromScreen(int sourceY, int sourceX, short[] dest, int destOffs, int length)
        {
            if (logicalYIsInScrollback(sourceY))
                screen.moveCharsFromScreen(logicalYScreenToScrollback(sourceY), sourceX, dest, destOffs, length);
            else
                moveCharsFromScrollback(logicalYScrollbackToInternalScrollbackY(sourceY), sourceX, dest, destOffs, length);
        }

        public void moveCharsFromScreen(int sourceY, int sourceX, short[] dest, int length)
        {
            moveCharsFromScreen(sourceY, sourceX, dest, 0, length);
        }

        public void moveCharsFromScreen(int a, int sourceY, int sourceX, short[] dest, int length)
        {
            if (logicalYIsInScrollback(sourceY))
                screen.FillLineBuffer(a, sourceY, sourceX, ref dest, length);
            else if ((a & 16384) == 0)
                moveCharsFromScrollback(logicalYScrollbackToInternalScrollbackY(sourceY), sourceX, dest, length);
            else
            {
                // We're storing two shorts per slot so hide it
                for (int i = 0; i < length; i++)
                {
                    if ((sourceX + i) % 2 == 0)
                        dest[i] = scrollbackChars[logicalYScrollbackToInternalScrollbackY(sourceY) * Screen.LOGICALXMAX + (sourceX + i) / 2];
                    else
                        dest[i] = 32;
                }
            }
        }

        public void scrollbackCopy()
        {
        }

        public void destroy()
        {
        }

        #endregion

        #endregion
    }
}
