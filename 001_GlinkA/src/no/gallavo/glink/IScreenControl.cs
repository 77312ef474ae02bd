/*
 * Contract driving a screen's cursor, repainting and clipboard, set up from a GlinkMain.
 */
namespace no.gallavo.glink
{
	public interface IScreenControl
	{
		void cursorOn(int cX, int cY);
		void cursorOff();
		void setUp(GlinkMain glinkMain);
		void repaint(int timer);
		void doCopy();
		void doPaste();
	}
}
