/*
 * Feeds list rows from the owning Sessions object's sessionNames list and supports drag
 * reordering: SwapItems moves a name, stores its new index in mMobileCellPosition so GetView hides
 * that row, and sets pendingDeletions on the owner.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;

namespace GlinkI
{
	public class SessionsAdapter : BaseAdapter<Java.Lang.Object>, IDraggableListView
	{
		private Sessions mContext;

		public SessionsAdapter(Sessions context)
		{
			mContext = context;
			// Int32.MinValue matches no row index, so no row is hidden until a swap sets a
			// position.
			mMobileCellPosition = Int32.MinValue;
		}
		public int mMobileCellPosition { get; set; }
		public override long GetItemId(int position) { return position; }
		public override Java.Lang.Object this[int posistion] { get { return null; } }
		public override int Count { get { return mContext.sessionNames.Count; } }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View v = convertView;
			if (v == null)
			{
				v = mContext.LayoutInflater.Inflate(Resource.Layout.cell, null);
			}
			v.FindViewById<ImageView>(Resource.Id.ivDragIcon).SetImageResource(Resource.Drawable.drag64x80);
			v.FindViewById<TextView>(Resource.Id.tvTitle).Text = (string)mContext.sessionNames[position];
			// Recycled views may keep an earlier hidden state or offset, so both are reset on
			// every call.
			v.Visibility = (mMobileCellPosition == position ? ViewStates.Invisible : ViewStates.Visible);
			v.TranslationY = 0;
			return v;
		}
		public void SwapItems(int sourceN, int destN)
		{
			// Removing and then inserting shifts the items in between by one; moving index 0 to 2
			// in A,B,C gives B,C,A.
			string tmpTtile = (string)mContext.sessionNames[sourceN];
			mContext.sessionNames.RemoveAt(sourceN);
			mContext.sessionNames.Insert(destN, tmpTtile);
			mMobileCellPosition = destN;
			NotifyDataSetChanged();
			mContext.pendingDeletions = true;
		}
	}
}
