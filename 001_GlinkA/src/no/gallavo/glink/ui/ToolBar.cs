/*
 * An empty ButtonBar subclass, separate from the config ToolBar type.
 */
using no.gallavo.glink.config;

namespace no.gallavo.glink.ui
{
    public class ToolBar : ButtonBar
    {
        public ToolBar()
        {
        }
    }
}
