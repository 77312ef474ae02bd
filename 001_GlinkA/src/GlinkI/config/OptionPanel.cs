/*
 * Plain holder for one settings panel: heading, help page path, and groups of setting names.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
    public class OptionPanel
    {
        public string     header;
        public string     help;
        /// <summary>
        /// In each group, the first two entries are display texts and any further entries are
        /// setting names.
        /// </summary>
        public string[][] optionNames;
    }
}
