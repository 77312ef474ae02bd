/*
 * A ButtonBar subclass whose own load hides the base method and does nothing.
 */
using no.gallavo.glink.config;

namespace no.gallavo.glink.ui
{
    public class KeyBar : ButtonBar
    {
        public KeyBar()
        {
        }
        public void load(no.gallavo.glink.config.ToolBar profile, bool withCmdTxt)
        {
        }
    }
}
