/*
 * Holds a keystroke as modifiers, character and key code, converts it to and from
 * semicolon-separated text, and compares and hashes by all three values.
 */
using System;

namespace no.gallavo.glink
{
    public class GlinkKeyStroke
    {
        private int modifiers;
        private int keyCode;
        private int keyChar;

        /// <summary>
        /// Expects "modifiers;keyChar;keyCode", e.g. "2;97;65"; without a semicolon all fields stay
        /// zero, and a non-numeric part stops parsing, leaving it and later fields zero.
        /// </summary>
        public GlinkKeyStroke(String s)
        {
            int i, j;
            modifiers = this.keyCode = keyChar = 0;
            i = s.IndexOf(';');
            if (i < 0)
                return;
            j = s.LastIndexOf(';');
            try
            {
                modifiers = Int32.Parse(s.Substring(0, i));
                keyChar = Int32.Parse(s.Substring(i + 1, j - (i + 1)));
                keyCode = Int32.Parse(s.Substring(j + 1));
            }
            catch (FormatException)
            {
                // do nothing
            }

        }
        public GlinkKeyStroke(int keyCode, int keyChar, int modifiers)
        {
            this.keyCode = keyCode;
            this.keyChar = keyChar;
            // Only bits from 16 upward are kept, so 0x20000 is stored as 2, the form ToString
            // writes and the string constructor reads.
            this.modifiers = modifiers >> 16;
        }

        public override bool Equals(Object obj)
        {
            if (obj is GlinkKeyStroke)
            {
                GlinkKeyStroke key = (GlinkKeyStroke)obj;
                if (key.keyChar == keyChar && key.keyCode == keyCode && key.modifiers == modifiers)
                    return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Adding one to each field keeps a zero field from zeroing the product.
            return ((keyChar + 1) * (2 * (keyCode + 1)) * (modifiers + 1));
        }

        public override String ToString()
        {
            return "" + modifiers + ";" + keyChar + ";" + keyCode;
        }
    }
}
