using System;
using System.Collections.Generic;
using System.Drawing;

using Android.Views;
using Android.Widget;

using Android.Content;
using Java.Lang;

using no.gallavo.glink.config;

using Texts = no.gallavo.glink.Texts;

using Glink.Internal;

namespace GlinkI
{
	/// <summary>
	/// Feeds an Android list from optionCells, one row per cell, with row layouts and texts taken
	/// from each cell and with colours and highlight state taken from the presenter.
	/// </summary>
	public class ScreenVipTableAdapter : BaseAdapter<Java.Lang.Object>
	{
		ScreenVipAtr mPresenter;
		List<OptionCell> optionCells;

		/// <summary>
		/// Keeps the list reference it is given, so Count and GetView follow later changes to that
		/// list.
		/// </summary>
		public ScreenVipTableAdapter ( ScreenVipAtr screenVipAtr, List<OptionCell> optionCells )
		{
			mPresenter = screenVipAtr;
			this.optionCells = optionCells;
		}

		/// <summary>
		/// The row position doubles as its id.
		/// </summary>
		public override long GetItemId ( int position )
		{
			return position;
		}

		public override Java.Lang.Object this [ int posistion ] {
			get {
				return null;
			}
		}

		public override int Count {
			get {
				return optionCells.Count;
			}
		}


		public override View GetView ( int position, View convertView, ViewGroup parent )
		{
			OptionCell tmp = optionCells [ position ];
			View view = convertView;
			// Inflates a new row when there is no recycled view or when the recycled view's Id
			// differs from the cell's viewId.
			if ( view == null || view.Id != tmp.viewId ) {
				view = mPresenter.LayoutInflater.Inflate ( tmp.viewId, null );
			}
			if ( tmp.cellType == OptionCell.CellType.Hdr || tmp.cellType == OptionCell.CellType.Footer ) {
				TextView hdr = view.FindViewById<TextView> ( Resource.Id.title );
				( view.FindViewById<TextView> ( Resource.Id.title ) ).Text = tmp.paramHdr;
				// Only the third row gets the centred, enlarged and coloured heading style.
				if ( position == 2 ) {
					if ( mPresenter.IsHighlighted () ) {
						hdr.PaintFlags = Android.Graphics.PaintFlags.UnderlineText;
					}
					hdr.Gravity = GravityFlags.Center;
					// Grows the text by a sixth in pixels, so 30 px becomes 35 px.
					hdr.SetTextSize ( Android.Util.ComplexUnitType.Px, hdr.TextSize + hdr.TextSize / (float)6.0 );
					var fg = new Android.Graphics.Color( mPresenter.GetColorArgb ( true ) );
					var bg = new Android.Graphics.Color( mPresenter.GetColorArgb ( false ) );
					hdr.SetTextColor ( fg );
					hdr.SetBackgroundColor ( bg );
				}
			} else {
				( view.FindViewById<TextView> ( Resource.Id.title ) ).Text = tmp.paramHdr;
				// paramSelected must be a valid index into paramList, or this lookup throws.
				var selItem = tmp.paramList[ tmp .paramSelected];
				( view.FindViewById<TextView> ( Resource.Id.detail ) ).Text = selItem;
				if ( tmp.cellType == OptionCell.CellType.Selection || tmp.cellType == OptionCell.CellType.Link ) {
					// Selection and Link rows right-align the img text.
					view.FindViewById<TextView> ( Resource.Id.img ).Gravity = GravityFlags.Right;
				}
				( view.FindViewById<TextView> ( Resource.Id.img ) ).Text= StringTable.GetString2(8408) ;
			}

			return view;
		}


	}

}
