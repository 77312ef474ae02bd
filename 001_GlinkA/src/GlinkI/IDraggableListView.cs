/*
 * Contract for list views that expose mMobileCellPosition and swap two items by index.
 */
namespace GlinkI
{
	public interface IDraggableListView
	{
		int mMobileCellPosition
		{
			set;
			get;
		}

		void SwapItems (int from, int to);
	}
}
