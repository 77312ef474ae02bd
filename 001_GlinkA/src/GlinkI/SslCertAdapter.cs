/*
 * Draws the rows that SslCert builds, reading the same optionCells list the activity fills. Each
 * row's layout comes from the cell's viewId. GetView sets only the label for header and footer
 * cells, and a label plus a green, left-aligned value for all other cells.
 */
using Android.Widget;
using System.Collections.Generic;
using Java.Lang;
using Android.Graphics;
using System.Linq;

namespace GlinkI
{
	/// <summary>
	/// Option adapter cell adapter.
	/// </summary>
	public class SslCertAdapter : BaseAdapter<Object>
	{
		private SslCert context;
		private List< OptionCell> optionCells;

		public SslCertAdapter(SslCert context, List<OptionCell> optionCells)
		{ 
			this.context = context;
			this.optionCells = optionCells;
		}

		public override long GetItemId (int position)
		{
			return position;
		}
		public override Object this[int posistion]
		{
			get
			{
				return null;
			}
		}
		public override int Count 
		{ 
			get
			{
				// Count follows the shared list, so every cell added before the adapter is set is
				// shown.
				return optionCells.Count();
			}
		}

		public override Android.Views.View GetView (int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			OptionCell optionCell = optionCells [position];
			Android.Views.View view = convertView;

			// A recycled view is reused only when its Id equals the cell's viewId; otherwise the
			// layout is inflated again.
			if (view == null || view.Id != optionCell.viewId)
				view = context.LayoutInflater.Inflate (optionCell.viewId, null);

			if (optionCell.cellType == OptionCell.CellType.Hdr || optionCell.cellType == OptionCell.CellType.Footer) {
				(view.FindViewById<TextView>(Resource.Id.lblRow)).Text = optionCell.paramHdr; 
			} else {
				(view.FindViewById<TextView>(Resource.Id.lblRow)).Text = optionCell.paramHdr; 
				var tc = (view.FindViewById<TextView>(Resource.Id.lbl1Row)); 
				tc.Text = optionCell.paramText; 
				tc.Gravity = Android.Views.GravityFlags.Left;
				tc.SetTextColor (new Color (0, 160, 48));
			}
			return view;
		}
	}
}
