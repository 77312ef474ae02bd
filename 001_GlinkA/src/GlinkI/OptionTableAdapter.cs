/*
 * Supplies a list control with one row per OptionCell. Each row is built by inflating the layout
 * named in the cell's viewId and is filled according to the cell's type. A recycled view is reused
 * only when its Id matches the cell's viewId; otherwise a new layout is inflated. The indexer
 * returns null, so callers reach cell data through their own list and the position rather than
 * through the adapter.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace GlinkI
{
	/// <summary>
	/// Adapter for populating options menu
	/// </summary>
	public class OptionTableAdapter : BaseAdapter<Java.Lang.Object>
	{
		Activity        activity;
		List<OptionCell> optionCells;

		/// <summary>
		/// Inits the view with option cells and converts to Android view
		/// </summary>
		/// <param name="context">Activity</param>
		/// <param name="optionCells">List of option cells</param>
		public OptionTableAdapter(Activity context, List<OptionCell> optionCells)
		{
			this.activity    = context;
			this.optionCells = optionCells;
		}

		public override long GetItemId(int position)
		{
			// The row position doubles as the item id.
			return position;
		}

		public override Java.Lang.Object this[int posistion]
		{
			get { return null; }
		}

		public override int Count
		{
			get { return optionCells.Count; }
		}

		/// <summary>
		/// Get the views and the item at every position in the collection
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			OptionCell cell = optionCells[position];
			View view = convertView; /// re-use an existing view, if one is available

			// Compares the recycled view's Id with the cell's layout id. On a mismatch a new row
			// is inflated, so views from another layout are not looked up.
			if (view == null || view.Id != cell.viewId) // otherwise create a new one
			{
			    // Inflated with no parent, so the new view is not attached here.
			    view = activity.LayoutInflater.Inflate(cell.viewId, null);
			}

		    if(cell.cellType == OptionCell.CellType.Hdr)
		    {
		        view.FindViewById<TextView>(Resource.Id.cellHeading).Text = cell.paramHdr;
		    }
            else if(cell.cellType == OptionCell.CellType.Footer)
            {
                view.FindViewById<TextView>(Resource.Id.cellFooterText).Text = cell.paramHdr;
            }
            else if(cell.cellType == OptionCell.CellType.Info)
            {
                // paramColor is used as a packed colour value for the info text.
                view.FindViewById<TextView>(Resource.Id.cellInfo).SetTextColor(new Color(cell.paramColor));
                view.FindViewById<TextView>(Resource.Id.cellInfo).Text = cell.paramHdr;
            }
            else if(cell.cellType == OptionCell.CellType.Switch)
            {
                view.FindViewById<TextView>(Resource.Id.cellSwitchText).Text = cell.paramHdr;
                view.FindViewById<CheckBox>(Resource.Id.cellSwitchItem).Checked = cell.paramChecked;
                // A disabled switch only has its label greyed; the checkbox still shows
                // paramChecked.
                if(cell.paramDisabled)
                {
                    view.FindViewById<TextView>(Resource.Id.cellSwitchText).SetTextColor(Color.Gray);
                }
            }
		    else /// populate the view
		    {
                view.FindViewById<TextView>(Resource.Id.cellHeading).Text = cell.paramHdr;
                // A List cell shows its selected entry, so paramSelected 2 shows paramList[2] and
                // must be a valid index. All other cell types show paramText.
                string strSubText = cell.cellType == OptionCell.CellType.List? cell.paramList[cell.paramSelected]:cell.paramText;
				TextView editText = view.FindViewById<TextView>(Resource.Id.cell_edit);
                editText.Text = strSubText;
				// Password cells get a masked text input type.
				if(cell.paramPassword) editText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
				// Text cells get a dark grey background, 0x30 in each channel.
				if(cell.cellType == OptionCell.CellType.Text) editText.SetBackgroundColor(new Android.Graphics.Color(0x30, 0x30,0x30));
				// Link and List rows put the glyph at code point 0xF078 in the icon view; every
				// other row type gets empty text.
				string strIcon = cell.cellType == OptionCell.CellType.Link || cell.cellType == OptionCell.CellType.List? char.ConvertFromUtf32(0xF078) :"";
				// Only Link rows right-align the icon view.
				if(cell.cellType == OptionCell.CellType.Link) view.FindViewById<TextView>(Resource.Id.cell_icon).Gravity = GravityFlags.Right;
			    view.FindViewById<TextView>(Resource.Id.cell_icon).Text = strIcon; 
                if (cell.paramDisabled)
                {
                    view.FindViewById<TextView>(Resource.Id.cellHeading).SetTextColor(Color.Gray);
                }
			}
            return view;
		}
	}
}
