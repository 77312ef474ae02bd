/*
 * Defines minimal types so references to scripting, forms and drawing APIs compile: the Script
 * methods return false or null and do nothing else, and the other classes carry only the fields
 * shown, with no logic.
 */
using System;
using System.IO;
using no.gallavo.glink.script;

namespace no.gallavo.glink.script
{
    /// <summary>
    /// Root class for all scripts. This is a dummy class so we can compile without Colosse support.
    /// </summary>
    public class Script
    {
        /// <summary>
        /// Returns false whatever the argument.
        /// </summary>
        public bool upCheck(int c)
        {
            return false;
        }

        public Script startScript(GlinkMain glmain, StreamReader _in, string name)
        {
            return null;
        }

        public static Script startScript(GlinkMain glmain, String ins)
        {
            return null;
        }
    }
}

namespace System.Windows.Forms
{
    public class Cursor
    {
    }
}

namespace no.gallavo.glinkui
{
    public class Font
    {
        public float Size;
    }

    public class FontStyle
    {
        public static int Bold = 0;
    }
}

namespace System.Windows.Forms
{
    public class Form
    {
    }
}

namespace System.Drawing
{
    public class Image
    {
    }
}

namespace System.Windows.Forms
{
    public class MessageBox
    {
        public static void Show(string msg)
        {
        }
    }
}

namespace System.Drawing
{
    public class Pen
    {
        public Color Color;
    }

    public class SolidBrush
    {
        public Color Color;

        /// <summary>
        /// The color argument is ignored, so Color keeps its default value.
        /// </summary>
        public SolidBrush(Color color)
        {
        }
    }

}
