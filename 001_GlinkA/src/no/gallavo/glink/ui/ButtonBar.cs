/*
 * A button bar base type whose constructor and profile load method do nothing.
 */
using no.gallavo.glink.config;

namespace no.gallavo.glink.ui
{
    public class ButtonBar
    {
        public ButtonBar()
        {
        }
        public void load(no.gallavo.glink.config.ToolBar profile, bool withCmdTxt)
        {
        }
    }
}
