/*
 * Supplies the rows of an Android list for choosing toolbar function keys. Each FnKeyBarCell
 * describes one row, either a header or a key cell, and names the layout that row uses. GetView
 * inflates that layout when the recycled view does not fit and fills its text views. A key cell
 * either carries its own FnKey or points into toolbarUnits by unit, section and row. Select-mode
 * cells use a layout with a checkbox that mirrors the cell's isChecked flag.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using Java.Lang;
using GLink.Resource;
using Android.Runtime;

namespace GlinkI
{
	public class FnKeyBarAdapter : BaseAdapter<Java.Lang.Object>
	{
		FnKeyBarSetup context;

		/// <summary>
		/// Indexed as [unit][section][row], and read only for key cells built without their own
		/// FnKey.
		/// </summary>
		List<List<FnKey>>[] toolbarUnits;
		List<FnKeyBarCell> fnKeyBarCells;

		public FnKeyBarAdapter (FnKeyBarSetup context, List<List<FnKey>>[] toolbarUnits, List<FnKeyBarCell> fnKeyBarCells)
		{
			this.context = context;
			this.toolbarUnits = toolbarUnits;
			this.fnKeyBarCells = fnKeyBarCells;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		/// <summary>
		/// Always returns null, so rows come from GetView by position and never from this indexer.
		/// </summary>
		public override Java.Lang.Object this[int posistion]
		{
			get {return null;}
		}

		public override int Count 
		{
			get {return fnKeyBarCells.Count ();}
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			FnKeyBarCell fnKeyBarCell = fnKeyBarCells[position];

			// The recycled view is kept only when its Id equals the cell's layout id; otherwise
			// the layout is inflated again with no parent.
			if (view == null || (view != null && view.Id != fnKeyBarCell.viewId))
				view = context.LayoutInflater.Inflate (fnKeyBarCell.viewId, null);

			// Every kind other than CELL, including DETAIL_CELL, is drawn as a header through
			// textview5.
			if (fnKeyBarCell.kind == FnKeyBarCell.CellKind.CELL) {
				FnKey fnKey;

				// A cell's own FnKey wins; otherwise unit 0, section 2, row 1 reads
				// toolbarUnits[0][2][1].
				if (fnKeyBarCell.fnKey != null)
					fnKey = fnKeyBarCell.fnKey;
				else
					fnKey = toolbarUnits [fnKeyBarCell.unit] [fnKeyBarCell.section] [fnKeyBarCell.row];

				// The view ids used here must match the layout picked in the cell's constructor:
				// toolbarselectcell2 for select mode, toolbarselectcell1 otherwise.
				if (fnKeyBarCell.selectMode) {
					((TextView)view.FindViewById (Resource.Id.textview1)).Text = fnKey.Action;
					((TextView)view.FindViewById (Resource.Id.textview2)).Text = fnKey.Label;
					((CheckBox)view.FindViewById (Resource.Id.checkbox1)).Checked = fnKeyBarCells[position].isChecked;
				} else {
					((TextView)view.FindViewById (Resource.Id.textview3)).Text = fnKey.Action;
					((TextView)view.FindViewById (Resource.Id.textview4)).Text = fnKey.Label;
				}
			} else
				((TextView)view.FindViewById (Resource.Id.textview5)).Text = fnKeyBarCell.header;

			return view;
		}
	}

	public class FnKeyBarCell
	{
		internal enum CellKind {CELL, HEADER, DETAIL_CELL}
		internal const CellKind KEY = CellKind.CELL;

		internal CellKind kind;
		internal string header;
		internal int section;
		internal int row;
		internal bool selectMode;
		internal bool isChecked;
		internal int unit;
		internal FnKey fnKey;
		/// <summary>
		/// Stays -1 only until a constructor sets the layout id.
		/// </summary>
		public int viewId = -1;

		public FnKeyBarCell (int unit, int section, int row, bool selectMode)
		{
			kind = CellKind.CELL;
			this.unit = unit;
			this.section = section;
			this.row = row;
			this.selectMode = selectMode;

			viewId = selectMode ? Resource.Layout.toolbarselectcell2 : Resource.Layout.toolbarselectcell1;
		}

		/// <summary>
		/// Leaves unit and row at 0, so GetView depends on fnKey being non-null; a null key would
		/// fall back to toolbarUnits[0][section][0].
		/// </summary>
		public FnKeyBarCell (int section, FnKey fnKey, bool selectMode)
		{
			kind = CellKind.CELL;
			this.section = section;
			this.fnKey = fnKey;
			this.selectMode = selectMode;
			viewId = selectMode ? Resource.Layout.toolbarselectcell2 : Resource.Layout.toolbarselectcell1;
		}

		public FnKeyBarCell (int section, string header)
		{
			kind = CellKind.HEADER;
			this.section = section;
			this.header = header;
			viewId = Resource.Layout.toolbarselectheader;
		}
	}
}
