/*
 * Lets the user edit, for one screen profile, the AND and OR attribute masks of each attribute
 * slot, with one three-way choice per mask bit. setAttsFromScreen copies the screen's arrays into
 * working copies and builds the option rows, which the list view shows through
 * ScreenVipTableAdapter. A pick in a selection dialog goes through RefreshSelection, which writes
 * the choice into the working masks and then re-derives every row's choice. Changes stay in the
 * working arrays until the user leaves through Home or Back, when SaveAttributes stores only the
 * entries that differ and saves the profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;


using no.gallavo.glink;
using Texts = no.gallavo.glink.Texts;
using no.gallavo.glink.config;
using Screen = no.gallavo.glink.config.Screen;

using no.gallavo.glinkui;
using Android.Webkit;

using Glink.Internal;

namespace GlinkI
{
	[Activity ( Label = "New" )]
	public class ScreenVipAtr : Activity
	{
		/// <summary>
		/// Row whose selected position picks the slot being edited; that position maps through
		/// bitsOrder to an index into the mask arrays.
		/// </summary>
		internal OptionCell attributeCell;
		/// <summary>
		/// Working copies of the screen's AND and OR masks; only these change until SaveAttributes
		/// compares them with the screen's own arrays.
		/// </summary>
		int[] andAttsTmp;
		int[] orAttsTmp;
		/// <summary>
		/// Mask array index of the slot being edited; andAttTmp and orAttTmp hold that slot's two
		/// masks while its rows are edited.
		/// </summary>
		int chosenParamIdx;
		int andAttTmp;
		int orAttTmp;

		SharedObjects shared;

		ListView listView;
		internal GlinkControl glinkControl;
		GlinkMain glmain;
		Screen screen;

		const int RESULT_SAVE = 1;
		const int RESULT_IDM = 2;
		const int RESULT_BACK = 99;

		/// <summary>
		/// Maps a position in attributeCell's list to a mask array index, so position 0 edits index
		/// 26; the largest value is 30, so both mask arrays need at least 31 entries.
		/// </summary>
		int[] bitsOrder = { 26,7,15,23, 0,8,16,24,  1,9,17,25,  2,10,18,28, 3,11,19,29, 4,12,20,30, 5,13,21,6,  14,22 };
		/// <summary>
		/// Only its length, eight, is read here; it sets how many per-bit rows are built.
		/// </summary>
		int[] variantsOrder = { 0,4, 1,5, 2,6, 3,7 };

		ArrayList vars26 = new ArrayList ();

		internal ArrayList choiceLabels = new ArrayList ();
		internal ArrayList attributeCells = new ArrayList ();

		/// <summary>
		/// Index into attributeCells of the row changed by the latest dialog pick; updateVariant
		/// does nothing while it is negative.
		/// </summary>
		internal int pendingCellIndex = -1;

		List<OptionCell> baseOptions = new List<OptionCell> ();

		/// <summary>
		/// List position of the last clicked row, or -1 when no click is waiting for a dialog
		/// answer.
		/// </summary>
		int handleClickFor = -1;


		/// <summary>
		/// Label i of the slot row comes from a text id offset by bitsOrder[i], so it names the
		/// slot it selects; all eight per-bit rows share the same three choice labels.
		/// </summary>
		void setAttsFromScreen ()
		{
			andAttsTmp = new int[ screen.andAtts.Length ];
			orAttsTmp = new int[ screen.orAtts.Length ];
			for ( int i = 0 ; i < screen.andAtts.Length ; i++ ) {
				andAttsTmp [ i ] = screen.andAtts [ i ];
			}
			for ( int i = 0 ; i < screen.orAtts.Length ; i++ ) {
				orAttsTmp [ i ] = screen.orAtts [ i ];
			}

			for ( int i = 0 ; i < bitsOrder.Length ; i++ ) {
				vars26.Add ( Texts.getText ( bitsOrder [ i ] + 1203 ) );
			}

			attributeCell = new OptionCell ( "", Texts.getText ( 1201 ), vars26, 0 );


			for ( int i = 0 ; i < 3 ; i++ ) {
				choiceLabels.Add ( Texts.getText ( 1243 + i ) );
			}

			for ( int i = 0 ; i < variantsOrder.Length ; i++ ) {
				attributeCells.Add ( new OptionCell ( "", Texts.getText ( 1235 + i ), choiceLabels, 0 ) );
			}

		}

		/// <summary>
		/// Restores both working arrays from Screen's initial arrays without saving, then reloads
		/// the current slot and re-marks its rows; the screen receives the values only when the
		/// activity is left.
		/// </summary>
		internal void ResetToDefaults ()
		{
			for ( int i = 0 ; i < screen.andAtts.Length ; i++ ) {
				andAttsTmp [ i ] = Screen.andAttsIni [ i ];
			}
			for ( int i = 0 ; i < screen.orAtts.Length ; i++ ) {
				orAttsTmp [ i ] = Screen.orAttsIni [ i ];
			}
			andAttTmp = andAttsTmp [ chosenParamIdx ];
			orAttTmp = orAttsTmp [ chosenParamIdx ];
			setVariants ();
			( (BaseAdapter)listView.Adapter ).NotifyDataSetChanged ();
		}

		/// <summary>
		/// The low byte of the OR mask indexes colorChart, and bit 0x80 of that entry flags
		/// highlighting.
		/// </summary>
		internal bool IsHighlighted ()
		{
			int color = orAttTmp & 0xff;
			int fg = screen.colorChart [ color ];
			return ( fg & 0x80 ) != 0;

		}

		/// <summary>
		/// The colorChart entry packs both colours: for entry 0x35 the foreground is colourMap[5]
		/// and the background colourMap[16 + 3], so backgrounds come from entries 16 to 23.
		/// </summary>
		internal int GetColorArgb ( bool foreground )
		{
			int color = orAttTmp & 0xff;
			int fg = screen.colorChart [ color ];
			if ( foreground ) {
				return screen.colourMap [ fg & 0x0f ].ToArgb ();
			} else {
				return screen.colourMap [ 16 + ( ( fg >> 4 ) & 7 ) ].ToArgb ();
			}
		}

		/// <summary>
		/// An OR bit gives choice 1 even when the AND bit is also set; an AND bit alone gives 0,
		/// and neither gives 2.
		/// </summary>
		void markVariant ( int v, int b )
		{
			if ( ( b & orAttTmp ) != 0 )
				( (OptionCell)attributeCells [ v ] ).paramSelected = 1;
			else if ( ( b & andAttTmp ) != 0 )
				( (OptionCell)attributeCells [ v ] ).paramSelected = 0;
			else
				( (OptionCell)attributeCells [ v ] ).paramSelected = 2;
		}

		/// <summary>
		/// The row-to-bit pairing here must match the switch in updateVariant, or a pick would
		/// change a different bit than the row shows.
		/// </summary>
		void setVariants ()
		{
			chosenParamIdx = bitsOrder [ attributeCell.paramSelected ];
			andAttTmp = andAttsTmp [ chosenParamIdx ];
			orAttTmp = orAttsTmp [ chosenParamIdx ];
			markVariant ( 0, 4 );
			markVariant ( 1, 2 );
			markVariant ( 2, 1 );
			markVariant ( 3, 8 );
			markVariant ( 4, 64 );
			markVariant ( 5, 32 );
			markVariant ( 6, 128 );
			markVariant ( 7, 16 );

		}

		/// <summary>
		/// Inverse of markVariant: 0 sets the AND bit and clears the OR bit, 1 sets both, 2 clears
		/// both. (x | bits) ^ bits clears the bits, e.g. OR mask 0x0C with bits 4 becomes 0x08.
		/// </summary>
		void setNewVariant ( int variant, int bits )
		{
			switch ( variant ) {
			case 0:
				andAttTmp |= bits;
				orAttTmp = ( orAttTmp | bits ) ^ bits;
				break;
			case 1:
				andAttTmp |= bits;
				orAttTmp |= bits;
				break;
			case 2:
				andAttTmp = ( andAttTmp | bits ) ^ bits;
				orAttTmp = ( orAttTmp | bits ) ^ bits;
				break;
			default:
				break;
			}
		}

		void updateVariant ()
		{
			if ( pendingCellIndex < 0 )
				return;
			int variant = ( (OptionCell)attributeCells [ pendingCellIndex ] ).paramSelected;
			switch ( pendingCellIndex ) {
			case 0:
				setNewVariant ( variant, 4 );
				break;
			case 1:
				setNewVariant ( variant, 2 );
				break;
			case 2:
				setNewVariant ( variant, 1 );
				break;
			case 3:
				setNewVariant ( variant, 8 );
				break;
			case 4:
				setNewVariant ( variant, 64 );
				break;
			case 5:
				setNewVariant ( variant, 32 );
				break;
			case 6:
				setNewVariant ( variant, 128 );
				break;
			case 7:
				setNewVariant ( variant, 16 );
				break;

			}
			// Without this write-back, the next reload from the working arrays would drop the
			// change.
			andAttsTmp [ chosenParamIdx ] = andAttTmp;
			orAttsTmp [ chosenParamIdx ] = orAttTmp;
		}

		/// <summary>
		/// The slot's masks must be loaded before updateVariant so the pick lands in the selected
		/// slot; setVariants then re-derives all eight rows from the result.
		/// </summary>
		internal void RefreshSelection ()
		{
			chosenParamIdx = bitsOrder [ attributeCell.paramSelected ];
			andAttTmp = andAttsTmp [ chosenParamIdx ];
			orAttTmp = orAttsTmp [ chosenParamIdx ];

			updateVariant ();

			setVariants ();
		}

		/// <summary>
		/// For each array the key is removed first and set again only when some entry differs, so
		/// no stale value stays once the values match the screen again. The profile is saved only
		/// when at least one array differs, and setup runs again only when glmain.screen is not
		/// null.
		/// </summary>
		internal void SaveAttributes ()
		{
			bool changed = false;
			string key = StringTable.GetString2( 10393 );
			string val = varyerChanges ( andAttsTmp, screen.andAtts );
			screen.removeValue ( key );
			if ( val != null ) {
				changed = true;
				screen.setValue ( key, val );
			}

			key= StringTable.GetString2( 10424 );
			val = varyerChanges ( orAttsTmp, screen.orAtts );
			screen.removeValue ( key );
			if ( val != null ) {
				changed = true;
				screen.setValue ( key, val );
			}

			if ( changed ) {
				screen.Changed ( true );
				screen.saveProfile ( glmain );
				if ( glmain.screen != null )
					screen.setup ( glmain );
			}

		}

		/// <summary>
		/// Adds one entry per differing index, a letter from the index (0 gives 'A', 1 gives 'B')
		/// followed by a separator and the formatted value in lower case, joined by another
		/// separator. Returns null when nothing differs; oldv must be at least as long as newv.
		/// </summary>
		string varyerChanges ( int[] newv, int[] oldv )
		{
			string res = string.Empty;
			for ( int i = 0 ; i < newv.Length ; i++ ) {
				if ( newv [ i ] != oldv [ i ] ) {
					if ( res.Length > 0 )
						res += StringTable.GetString2( 10453 );
					res += string.Empty + (char)( i + 65 ) + StringTable.GetString2( 7722 ) + newv [ i ].ToString( StringTable.GetString2( 10456 ) ).ToLower();
				}
			}
			if ( res.Length > 0 )
				return res;
			else
				return null;
		}


		/// <summary>
		/// setAttsFromScreen must run before RefreshSelection and setOptions, which read the
		/// working arrays and cells it creates, and baseOptions must be filled before the adapter
		/// gets it.
		/// </summary>
		protected override void OnCreate ( Bundle bundle )
		{
			base.OnCreate ( bundle );

			Window.SetSoftInputMode ( SoftInput.AdjustPan );

			shared = (SharedObjects)this.ApplicationContext;
			glinkControl = shared.currentControl;
			glmain = glinkControl.glmain;
			screen = (Screen)shared.firstObject;
			screen.setup ( shared.currentControl.glmain );
			setAttsFromScreen ();
			RefreshSelection ();
			setOptions ();

			SetContentView ( Resource.Layout.AtrVipColors );
			listView = FindViewById<ListView> ( Resource.Id.list );
			listView.ItemsCanFocus = false;
			listView.DescendantFocusability = DescendantFocusability.AfterDescendants;
			listView.Focusable = false;
			listView.ChoiceMode = ChoiceMode.Single;
			listView.Adapter = new ScreenVipTableAdapter ( this, baseOptions );

			// The position is kept so the dialog callback knows which row it answers; only
			// Selection rows open a dialog.
			listView.ItemClick += ( sender,e ) => {
				handleClickFor = e.Position;
				if ( baseOptions [ e.Position ].cellType == OptionCell.CellType.Selection ) {
					getListDialog ( baseOptions [ e.Position ] );
				}
			};

			ActionBar.SetDisplayHomeAsUpEnabled ( true );

		}

		/// <summary>
		/// Four rows precede the eight per-bit rows; getListDialog relies on this offset of four.
		/// </summary>
		void setOptions ()
		{

			baseOptions.Add ( new OptionCell ( Texts.getText( 1247 ), true ) );
			baseOptions.Add ( attributeCell );
			baseOptions.Add ( new OptionCell ( Texts.getText( 1202 ), true ) );
			baseOptions.Add ( new OptionCell ( Texts.getText( 1234 ), true ) );
			for ( int i = 0 ; i < attributeCells.Count ; i++ ) {
				baseOptions.Add ( (OptionCell)attributeCells [ i ] );
			}
		}



		/// <summary>
		/// Reads the dialog's focused view as an EditText for text rows or as a ListView otherwise,
		/// stores its value in the clicked row and clears handleClickFor.
		/// </summary>
		void getTextDialog ( object sender, DialogClickEventArgs e )
		{
			if ( handleClickFor < 0 )
				return;

			if ( baseOptions [ handleClickFor ].cellType == OptionCell.CellType.Text ) {
				EditText edt = (EditText)( (AlertDialog)sender ).CurrentFocus;
				baseOptions [ handleClickFor ].paramText = edt.Text;
			} else {
				ListView lv = (ListView)( (AlertDialog)sender ).CurrentFocus;
				baseOptions [ handleClickFor ].paramSelected = lv.CheckedItemPosition;
			}
			handleClickFor = -1;
			( (BaseAdapter)listView.Adapter ).NotifyDataSetChanged ();

		}

		void helpDialog ( object sender, DialogClickEventArgs e )
		{
		}


		void getListDialog ( object sender, DialogClickEventArgs e )
		{
			baseOptions [ handleClickFor ].paramSelected = e.Which;
			// Subtracting 4 turns the list position into an attributeCells index; a pick on the
			// slot row at position 1 gives -3, so RefreshSelection only switches slot.
			pendingCellIndex = handleClickFor - 4;

			RefreshSelection ();

			( (AlertDialog)sender ).Dismiss ();
			( (BaseAdapter)listView.Adapter ).NotifyDataSetChanged ();

		}

		void getListDialog ( OptionCell tmp )
		{
			AlertDialog.Builder builder = new AlertDialog.Builder ( this );
			builder.SetTitle ( tmp.paramHdr );

			// Picks come back through the other overload, with the chosen index in e.Which.
			builder.SetSingleChoiceItems ( tmp.paramList, tmp.paramSelected, getListDialog );
			builder.SetNeutralButton ( Texts.getText( 5062 ), helpDialog );
			AlertDialog alert = builder.Show ();
		}


		public override bool OnCreateOptionsMenu ( IMenu menu )
		{
			addMenuItem ( menu, RESULT_IDM, Texts.getText( 1246 ), ShowAsAction.Always, 0 , true);
			addMenuItem ( menu, RESULT_BACK, Texts.getText( 5014 ), ShowAsAction.WithText, Resource.Drawable.webhelp, true );

			return true;
		}

		/// <summary>
		/// The icon is set only for a positive resource id, and visibility is changed only when
		/// hiding the item.
		/// </summary>
		private void addMenuItem ( IMenu menu, int menuitemid, string title, ShowAsAction showAsAction, int iconResId, bool isVisible )
		{
			IMenuItem menuItem = menu.Add ( 0, menuitemid, 0, title );
			menuItem.SetShowAsAction ( showAsAction );
			if ( iconResId > 0 ) {
				menuItem.SetIcon ( iconResId );
			}
			if ( !isVisible ) {
				menuItem.SetVisible ( isVisible);
			}

		}

		public override bool OnOptionsItemSelected ( IMenuItem item )
		{
			// Respond to the action bar's Up/Home button
			switch ( item.ItemId ) {
			case Android.Resource.Id.Home:
				returnToCaller ();
				break;
			case RESULT_IDM:
				ResetToDefaults ();
				break;
			case RESULT_BACK:
				var viewWeb = new Intent ( this, typeof ( WebHelp ) );
				viewWeb.PutExtra(StringTable.GetString2(  312 ), StringTable.GetString2( 10459 ));
				StartActivity ( viewWeb );
				break;

			}
			return true;
		}

		/// <summary>
		/// Selects the first entry containing tmp, stops at a null entry, and otherwise falls back
		/// to position 0.
		/// </summary>
		void searchForKnown ( string tmp, OptionCell adap )
		{
			for ( int a = 0 ; a < adap.paramList.Count () && tmp != null ; a++ ) {
				string instr = adap.paramList [ a ];
				if ( instr == null )
					break;
				int idx = instr.IndexOf ( tmp );
				if ( idx >= 0 ) {
					adap.paramSelected = a;
					return;
				}
			}
			adap.paramSelected = 0;
		}

		void MakeFToast ( string why, string msg )
		{
			Toast.MakeText ( this,msg, ToastLength.Short ).Show ();
		}

		/// <summary>
		/// Home and Back both come here, so leaving through either saves before returning Ok.
		/// </summary>
		void returnToCaller ()
		{
			SaveAttributes ();
			SetResult ( Result.Ok );
			Finish ();


		}

		public override void OnBackPressed ()
		{
			returnToCaller ();
		}

	}

}
