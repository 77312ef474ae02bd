/*
 * Contract for updating a mark from start to end and setting a Windows Forms cursor.
 */
using System.Windows.Forms;

namespace no.gallavo.glink.utils
{
	public interface Markable
	{
		void updateMark(int start, int end);
		void setCursor(Cursor cursor);
	}
}
