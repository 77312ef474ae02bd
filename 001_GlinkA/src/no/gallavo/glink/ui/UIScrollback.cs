/*
 * Contract for moving to a range of scrollback lines, copying scrollback and clearing it.
 */
namespace no.gallavo.glink.ui
{
	public interface UIScrollback
	{
		void moveToScrollback(int line, int nLines);
		void scrollbackCopy();
		void clearScrollback();
	}
}
