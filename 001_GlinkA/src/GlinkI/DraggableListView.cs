using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace GlinkI
{
	// A ListView whose rows can be dragged to a new place: a long press picks a row up, moving the finger
	// moves it over the other rows (the adapter's IDraggableListView.SwapItems), lifting it drops it there.
	public class DraggableListView : ListView
	{
		private int mobilePosition = -1;

		public DraggableListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			ItemLongClick += startDrag;
		}

		private IDraggableListView draggable
		{
			get { return Adapter as IDraggableListView; }
		}

		private void startDrag(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			if (draggable == null)
			{
				e.Handled = false;
				return;
			}
			mobilePosition = e.Position;
			draggable.mMobileCellPosition = mobilePosition;
			((BaseAdapter)Adapter).NotifyDataSetChanged();
			e.Handled = true;
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			if (mobilePosition < 0 || draggable == null)
			{
				return base.OnTouchEvent(e);
			}
			switch (e.Action & MotionEventActions.Mask)
			{
				case MotionEventActions.Move:
					int to = PointToPosition((int)e.GetX(), (int)e.GetY());
					if (to >= 0 && to != mobilePosition)
					{
						draggable.SwapItems(mobilePosition, to);
						mobilePosition = to;
					}
					break;
				case MotionEventActions.Up:
				case MotionEventActions.Cancel:
					// Drop: the moved row shows again and is the chosen one
					draggable.mMobileCellPosition = Int32.MinValue;
					SetItemChecked(mobilePosition, true);
					mobilePosition = -1;
					((BaseAdapter)Adapter).NotifyDataSetChanged();
					break;
			}
			return true;
		}
	}
}
