/*
 * Shows and edits the terminal screen's colour settings as an Android list, with one activity
 * class serving as both a menu and a picker. In edit mode the rows are the screen and status
 * foreground and background palette indexes, plus links that reopen the same activity as an
 * eight-entry palette list. Picking a palette entry there starts AdjustColor. The working colour
 * array lives in the shared application object, so every nested instance and AdjustColor see the
 * same copy. Leaving through Back or Home writes any differences into the screen profile, saves it
 * and reports Ok, which makes the caller refresh its rows.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using no.gallavo.glink.ext;

namespace GlinkI
{
	/// <summary>
	/// Builds one row per ColorCell, choosing the layout and filling in text and colour swatches
	/// from the cell type.
	/// </summary>
	public class ColorTableAdapter : BaseAdapter<Java.Lang.Object>
	{
		Activity context;
		List<ColorCell> cells;

		/// <summary>
		/// The palette array handed in by the activity; GetView reads the swatch colours from it
		/// every time a row is drawn, so it shows the array's current values.
		/// </summary>
		Color [] colorMap;
		/// <summary>
		/// True when ScreenColors is in edit mode; List rows then show no "..." marker.
		/// </summary>
		bool selectItem;

		public ColorTableAdapter (Activity context, List<ColorCell> colorCells, Color [] colorMap, bool modeSelect)
		{
			this.context = context;
			this.cells = colorCells;
			this.colorMap = colorMap;
			this.selectItem = modeSelect;
		}

		public override long GetItemId (int position)
		{
			return position;
		}
		public override Java.Lang.Object this [int posistion] {
			get { return null; }
		}

		public override int Count {
			get { return cells.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			ColorCell item = cells [position];
			View view = convertView;
			// A recycled view is reused only when its Id equals the cell's layout id; otherwise a
			// fresh row is inflated from that layout.
			if (view == null || view.Id != item.viewId)
				view = context.LayoutInflater.Inflate(item.viewId, null);

			// Headers and footers only carry a caption and have none of the colour row widgets.
			if (item.cellType == ColorCell.CellType.Hdr || item.cellType == ColorCell.CellType.Footer)
			{
				view.FindViewById<TextView>(Resource.Id.colorToDo).Text = item.label;
			}
			else
			{
				view.FindViewById<TextView>(Resource.Id.colorcellText).Text = item.label;

				string cellText = string.Empty;
				if (item.cellType == ColorCell.CellType.Link || item.cellType == ColorCell.CellType.List)
				{
					cellText = "...";

					if (item.cellType == ColorCell.CellType.Link)
					{
						view.FindViewById<TextView>(Resource.Id.colorcellButtons).Gravity = GravityFlags.Right;
					}
				}

				if (item.cellType == ColorCell.CellType.List)
				{
					view.FindViewById<LinearLayout>(Resource.Id.colorList).SetBackgroundColor(global::Android.Graphics.Color.Red);
					// The front and back swatches come from the same palette index and colour
					// type, differing only in the final flag passed to GetPaletteColor.
					view.FindViewById<TextView>(Resource.Id.colorFront).SetBackgroundColor(ColorCell.GetPaletteColor(colorMap, item.colorIndex, item.colorType, false));
					view.FindViewById<TextView>(Resource.Id.colorBack).SetBackgroundColor(ColorCell.GetPaletteColor(colorMap, item.colorIndex, item.colorType, true));

					if (selectItem)
					{
						cellText = string.Empty;
					}
					else
					{
						cellText = "...";
					}
				}

				view.FindViewById<TextView>(Resource.Id.colorcellButtons).Text = cellText;
			}

			return view;
		}
	}

	[Activity(Label = "Screen colors")]
	public class ScreenColors : Activity
	{
		SharedObjects appData;
		ListView list;
		no.gallavo.glinkui.GlinkControl glc;
		no.gallavo.glink.config.Screen scr;
		const int SCREEN_COLORS = 1;
		const int ADJUST_COLOR = 2;
		no.gallavo.glink.GlinkMain glmain;

		public string [] colorList = new string[8];

		List<ColorCell> cells = new List<ColorCell> ();

		internal enum ColorTarget {Foreground=0, ForegroundHighlight=1, Background=2, Edit=3}
		ColorTarget listMode = ColorTarget.Edit;
		int selectedItem = -1;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			Window.SetSoftInputMode(SoftInput.AdjustPan);

			// Without a LISTMODE extra the activity opens in edit mode; nested instances receive
			// Foreground, ForegroundHighlight or Background from ListOnItemClick.
			listMode = (ColorTarget)Intent.GetIntExtra("LISTMODE", (Int32)ColorTarget.Edit);

			appData = (SharedObjects)ApplicationContext;
			glc = appData.currentControl;
			scr = (no.gallavo.glink.config.Screen)appData.firstObject;

			// The working copy is made only once, while appData.colors is still null. Later
			// instances reuse it, so edits made by nested activities survive until saveCurrent
			// compares them with scr.colourMap.
			if (appData.colors == null) {
				appData.colors = new Color[scr.colourMap.Length];
				for (int i = 0; i < appData.colors.Length; i++) {
					appData.colors [i] = scr.colourMap [i];
					}
				}

			// Loads the eight palette names from text ids 4123 to 4130; they label the select-mode
			// rows and the choices in the edit dialog.
			for (int i = 0; i < 8; i++)
			{
				colorList [i] = no.gallavo.glink.Texts.getText (4123 + i);
			}

			SetContentView (Resource.Layout.screencolors);

			//Get our list
			list = FindViewById<ListView>(Resource.Id.colorlist);
			list.ItemsCanFocus = false;
			list.DescendantFocusability = DescendantFocusability.FocusAfterDescendants;
			list.Focusable = false;
			list.ChoiceMode = ChoiceMode.Single;

			// Cells are filled after the adapter is set, because the adapter holds the same list
			// object.
			list.Adapter = new ColorTableAdapter(this, cells, appData.colors, listMode == ColorTarget.Edit);

			list.ItemClick += ListOnItemClick;

			glmain = glc.glmain;

			if (listMode == ColorTarget.Edit)
			{
				setColorLinksList ();
			}
			else
			{
				createColorSelectList ();
			}

			this.ActionBar.Title = Intent.GetStringExtra ("TITLE");
			this.ActionBar.Subtitle = Intent.GetStringExtra ("TEXTID");
			this.ActionBar.SetDisplayHomeAsUpEnabled(true); 
			}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (resultCode == Result.Ok)
			{
				((BaseAdapter)list.Adapter).NotifyDataSetChanged();
			}
		}

		/// <summary>
		/// Cells 1 to 4 must stay in this order, because saveCurrent reads them by index. Each byte
		/// packs foreground in the low three bits and background in bits 4 to 6. For example,
		/// scrColor 0x17 gives foreground 7 and background 1.
		/// </summary>
		private void setColorLinksList()
		{
			cells.Add (new ColorCell (no.gallavo.glink.Texts.getText (4138), true));
			cells.Add (new ColorCell (ColorCell.CellType.List, no.gallavo.glink.Texts.getText (4135), scr.scrColor & 0x07, ColorCell.ColorType.FG_BOTH));
			cells.Add (new ColorCell (ColorCell.CellType.List, no.gallavo.glink.Texts.getText (4131), (scr.scrColor >> 4) & 0x07, ColorCell.ColorType.BG));
			cells.Add (new ColorCell (ColorCell.CellType.List, no.gallavo.glink.Texts.getText (4136), scr.stsColor & 0x07, ColorCell.ColorType.FG));
			cells.Add (new ColorCell (ColorCell.CellType.List, no.gallavo.glink.Texts.getText (4137), (scr.stsColor >> 4) & 0x07, ColorCell.ColorType.BG));

			cells.Add (new ColorCell (no.gallavo.glink.Texts.getText (4139), true));
			// Link rows carry only a colour type; the index 0 is not shown, because GetView draws
			// swatches only for List rows.
			cells.Add (new ColorCell (ColorCell.CellType.Link, no.gallavo.glink.Texts.getText (4133), 0, ColorCell.ColorType.FG));
			cells.Add (new ColorCell (ColorCell.CellType.Link, no.gallavo.glink.Texts.getText (4132), 0, ColorCell.ColorType.FG_H));
			cells.Add (new ColorCell (ColorCell.CellType.Link, no.gallavo.glink.Texts.getText (4131), 0, ColorCell.ColorType.BG));
		}

		private void createColorSelectList()
		{
			ColorCell.ColorType colorType;
			if (listMode == ColorTarget.Foreground)
				colorType = ColorCell.ColorType.FG;
			else if (listMode == ColorTarget.ForegroundHighlight)
				colorType = ColorCell.ColorType.FG_H;
			else
				colorType = ColorCell.ColorType.BG;

			// In select mode the row position equals the palette index from 0 to 7, and that
			// position is passed on to AdjustColor as TOBJID.
			for (int i = 0; i < 8; i++)
			{
				cells.Add (new ColorCell (ColorCell.CellType.List, colorList [i], i, colorType));
			}
		}

		private void dialogClick(object sender, DialogClickEventArgs e)
		{
		}

		/// <summary>
		/// e.Which is the chosen position in colorList, which matches a palette index. selectedItem
		/// was set by the click that opened the dialog.
		/// </summary>
		private void setColor(object sender, DialogClickEventArgs e)
		{
			cells [selectedItem].colorIndex = e.Which;

			( (AlertDialog)sender ).Dismiss ();
			( (BaseAdapter)list.Adapter ).NotifyDataSetChanged ();
		}			


		void showColorSelect(ColorCell cItem)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder (this);
			alert.SetTitle (cItem.label);

			AlertDialog.Builder aColor = alert.SetSingleChoiceItems (colorList, cItem.colorIndex, setColor);
			// The neutral button's handler does nothing, so pressing it just closes the dialog and
			// leaves the cell unchanged.
			AlertDialog.Builder aNoop = alert.SetNeutralButton (no.gallavo.glink.Texts.getText (5062), dialogClick);
			AlertDialog aItem = alert.Show();
		}

		public void ListOnItemClick (Object sender, AdapterView.ItemClickEventArgs e)
		{
			selectedItem = e.Position;

			// Any row that is not a List row opens a nested ScreenColors for its colour type. A
			// colour type other than FG, FG_H or BG returns without opening anything.
			if (cells [e.Position].cellType != ColorCell.CellType.List)
			{
				Intent colorSelect = new Intent(this, typeof(ScreenColors));
				colorSelect.PutExtra("TITLE", cells [e.Position].label);
				colorSelect.PutExtra("TEXTID", no.gallavo.glink.Texts.getText(4139));

				ColorTarget target;
				switch (cells [e.Position].colorType)
				{
				case ColorCell.ColorType.FG:
					target = ColorTarget.Foreground;
					break;
				case ColorCell.ColorType.FG_H:
					target = ColorTarget.ForegroundHighlight;
					break;
				case ColorCell.ColorType.BG:
					target = ColorTarget.Background;
					break;
				default:
					return;
				}

				colorSelect.PutExtra("LISTMODE", (Int32)target);
				StartActivityForResult(colorSelect, 0);
				return;
			}

			// In edit mode a List row holds a palette index, so a dialog changes it in place. In
			// select mode the row is a palette slot, whose actual colour AdjustColor edits.
			if (listMode == ColorTarget.Edit)
			{
				showColorSelect (cells [e.Position]);
				return;
			}

			Intent colorLink = new Intent(this, typeof(AdjustColor));
			colorLink.PutExtra("TITLE", no.gallavo.glink.Texts.getText(4139));
			colorLink.PutExtra("TEXTID", cells [e.Position].label);
			colorLink.PutExtra("TOBJID", e.Position);
			colorLink.PutExtra("LISTMODE", (Int32)listMode);

			StartActivityForResult(colorLink, 0);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId) 
			{ 
			case global::Android.Resource.Id.Home: 
				saveCurrent ();
				Finish ();
				break;

			default: 
				break; 
			} 

			return true;
		}

		void changeAnswer(string titl, string message)
		{
			Toast.MakeText(this, message, ToastLength.Short).Show();
		}


		/// <summary>
		/// Runs before Finish on both Back and Home, so any change reaches the profile and the Ok
		/// result reaches the calling instance.
		/// </summary>
		private void saveCurrent()
		{

			if (listMode != ColorTarget.Edit)
			{
				bool updated = false;

				int j = 0;
				// Walks all 24 palette slots, starting at 16 and wrapping to 0, while j counts
				// from 0 to 23. Slot 16 therefore maps to option name 9 and slot 0 to option name
				// 17. Only slots that differ from scr.colourMap are rewritten.
				for (int i = 16; j < 24; i++)
				{
					if (i >= 24)
						i = 0;

					if (appData.colors [i].ToArgb () != scr.colourMap [i].ToArgb ())
					{
						String txt = no.gallavo.glink.config.Screen.screenOptionNames [9 + j] [0];
						// Each changed option's old value is removed before the new hex string is
						// set.
						scr.removeValue(txt);
						scr.setValue (txt, colorHtml (appData.colors [i].ToArgb ()));
						updated = true;
					}
					j++;
				}
				if (updated)
				{
					scr.Changed(true);
					scr.saveProfile (glmain);

					// The profile is saved either way, but the live settings are reapplied only
					// when glmain has a screen.
					if (glmain.screen != null)
					{
						scr.setup (glmain);
					}
					SetResult (Result.Ok);
				}
			}
			else // List of linked colours
			{
				// Repacks the four edited indexes the same way setColorLinksList unpacked them.
				// For example, foreground 7 and background 1 give 0x17.
				int scrColor = cells [1].colorIndex | (cells [2].colorIndex << 4);
				int stsColor = cells [3].colorIndex | (cells [4].colorIndex << 4);

				if (scrColor != scr.scrColor || stsColor != scr.stsColor)
				{
					scr.setValue ("screen.scrColor", scrColor);
					scr.setValue ("screen.stsColor", stsColor);

					scr.Changed(true);
					scr.saveProfile (glmain);

					if (glmain.screen != null)
					{
						scr.setup (glmain);
					}
					SetResult (Result.Ok);
				}
			}	
		}

		/// <summary>
		/// Formats an ARGB int as a lower-case HTML colour string. An opaque 0xFF336699 prints as
		/// "FF336699", and dropping the first two characters gives "#336699".
		/// </summary>
		private string colorHtml(int color)
		{
			return "#" + color.ToString ("X6").Substring (2).ToLower ();
		}

		public override void OnBackPressed() 
		{
			saveCurrent ();
			Finish ();
		}
	}
}
