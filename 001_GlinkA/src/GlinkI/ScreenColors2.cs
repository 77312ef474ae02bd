using System;
using System.Collections.Generic;
using Android.Util;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using no.gallavo.glink;
using no.gallavo.glink.config;
using Screen = no.gallavo.glink.config.Screen;
using no.gallavo.glink.ext;
using Android.Graphics;

using Glink.Internal;
using Android.Hardware;
using System.Timers;
using Android.Gms.Ads;
using Color = no.gallavo.glink.ext.Color;


namespace GlinkI
{
	[Activity(Label = "Screen colors")]
	public class ScreenColors2 : Activity
	{
		
		/// <summary>
		/// Application object cast from ApplicationContext; its colors array is shared with other
		/// screens and handed to the list adapter.
		/// </summary>
		private SharedObjects sharedObjects;
		private ListView listView;
		private Screen screen;
		/// <summary>
		/// Packed color value being edited: bits 0-3 hold the foreground index (0-7 normal, 8-15
		/// bright) and bits 4-6 hold the background index.
		/// </summary>
		private int colorCode;
		/// <summary>
		/// Read from the intent and passed back unchanged in the result.
		/// </summary>
		private int styleCode;

		/// <summary>
		/// Rows shown in the list: three header rows, each followed by eight selectable color rows,
		/// in the order normal foreground, bright foreground, background.
		/// </summary>
		private List<ColorCell> colorCells = new List<ColorCell>();

		/// <summary>
		/// Color names from eight consecutive text ids, shared by all three groups so the same
		/// index names the same color in each.
		/// </summary>
		public string[] colorList = new string[8];

		public ScreenColors2() {}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Window.SetSoftInputMode(SoftInput.AdjustPan);

			sharedObjects = (SharedObjects)ApplicationContext;
			screen = (Screen)sharedObjects.firstObject;

			// The screen's colour map is copied into the shared array only the first time, so
			// edits made there by earlier visits are kept.
			if (sharedObjects.colors == null)
			{
				sharedObjects.colors = new Color[screen.colourMap.Length];
				for (int i = 0; i < sharedObjects.colors.Length; i++)
				{
					sharedObjects.colors[i] = screen.colourMap[i];
				}
			}

			for (int i = 0; i < 8; i++)
			{
				colorList[i] = Texts.getText(4123 + i);
			}

			SetContentView(Resource.Layout.ScreenColors);

			listView = FindViewById<ListView>(Resource.Id.lstOptions);

			listView.ItemsCanFocus = false;
			listView.DescendantFocusability = DescendantFocusability.AfterDescendants;
			listView.Focusable = false;
			listView.ChoiceMode = ChoiceMode.Single;
			// The adapter also receives the shared colors array.
			listView.Adapter = new ColorCellAdapter(this, colorCells, sharedObjects.colors);
			listView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(this.OnColorItemClick);
			BuildColorCells();

			ActionBar.Title = Intent.GetStringExtra(StringTable.GetString2(1357));
			ActionBar.Subtitle = Intent.GetStringExtra(StringTable.GetString2(8833));
			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}

		/// <summary>
		/// Only a successful result redraws the list; other results leave it as it was.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (resultCode == Result.Ok)
			{
				((BaseAdapter)listView.Adapter).NotifyDataSetChanged();
			}
		}

		private int GetForegroundIndex(int code)
		{
			// Low four bits give 0-15; for 90 this is 10, a bright color.
			return code & 15;
		}

		private int GetBackgroundIndex(int code)
		{
			// Bits 4-6 only, so bit 7 is ignored; for 90 this is 5.
			return (code >> 4) & 7;
		}

		/// <summary>
		/// Decodes the incoming color code into the checked rows. With code 90 the foreground is
		/// 10, so no normal row is checked, bright row 2 is checked, and background row 5 is
		/// checked.
		/// </summary>
		private void BuildColorCells()
		{
			int selFg = 0;
			int selBg = 0;

			styleCode = Intent.GetIntExtra(StringTable.GetString2(10151), 0);
			colorCode = Intent.GetIntExtra(StringTable.GetString2(10164), 0);
			selFg = GetForegroundIndex(colorCode);
			selBg = GetBackgroundIndex(colorCode);

			colorCells.Add(new ColorCell(Texts.getText(4133), true));
			// A bright foreground (8 or above) leaves every normal row unchecked.
			int sel = (selFg < 8 ? selFg : -1);
			for (int i=0; i<8; i++)
			{
				colorCells.Add(new ColorCell(ColorCell.CellType.Switch, colorList[i], i, ColorCell.ColorType.FG, i==sel));
			}

			// Bright colors
			colorCells.Add(new ColorCell(Texts.getText(4132), true));
			sel = (selFg >= 8 ? selFg-8 : -1);
			for (int i = 0; i < 8; i++)
			{
				colorCells.Add(new ColorCell(ColorCell.CellType.Switch, colorList[i], i, ColorCell.ColorType.FG_H, i == sel));
			}

			// Background
			colorCells.Add(new ColorCell(Texts.getText(4131), true));
			for (int i = 0; i < 8; i++)
			{
				colorCells.Add(new ColorCell(ColorCell.CellType.Switch, colorList[i], i, ColorCell.ColorType.BG, i == selBg));
			}

		}

		/// <summary>
		/// Normal and bright foreground rows form one group, so picking a foreground unchecks all
		/// rows in both foreground groups, while a background pick touches only background rows.
		/// </summary>
		private void SelectColor(int colorIndex, ColorCell.ColorType colorType)
		{
			for (int i = 0; i < colorCells.Count; i ++)
			{
				if (colorCells[i].cellType != ColorCell.CellType.Switch)
				{
					continue;
				}

				if ((colorType == ColorCell.ColorType.FG || colorType == ColorCell.ColorType.FG_H) && colorCells[i].colorType == ColorCell.ColorType.BG)
				{
					continue;
				}
				else if ((colorType != ColorCell.ColorType.FG && colorType != ColorCell.ColorType.FG_H) && colorCells[i].colorType != ColorCell.ColorType.BG)
				{
					continue;
				}

				// A row is checked only when both its index and its group match, so index 3 in the
				// bright group does not check normal row 3.
				colorCells[i].isChecked = colorIndex == colorCells[i].colorIndex && colorType ==colorCells[i].colorType;
				if (colorCells[i].isChecked)
				{
					if (colorType == ColorCell.ColorType.FG)
					{
						// 65520 keeps bits 4-15 and clears the foreground bits; bits above 15 are
						// cleared too.
						colorCode = (colorCode & 65520) | colorCells[i].colorIndex;
					}
					else if (colorType == ColorCell.ColorType.FG_H)
					{
						// Bright colors are stored as 8-15, so bright index 3 gives 11.
						colorCode = (colorCode & 65520) | (colorCells[i].colorIndex + 8);
					}
					else //BG
					{
						// 65295 clears only bits 4-7 before the new background is shifted in;
						// index 5 sets 80.
						colorCode = (colorCode & 65295) | (colorCells[i].colorIndex << 4);
					}
				}
			}
		}

		private void OnColorItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Only the checkboxes can be clicked. The rest is only labels
			if (colorCells[e.Position].cellType == ColorCell.CellType.Switch)
			{
				// Toggle the selection between colors of the same type (FG or BG)
				SelectColor(colorCells[e.Position].colorIndex, colorCells[e.Position].colorType);
				((BaseAdapter)listView.Adapter).NotifyDataSetChanged();
			}
		}

		#region Menu
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// No menu items are added; returning true still lets the action bar's up button reach
			// OnOptionsItemSelected.
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					// The result must be set before Finish so the caller receives the edited code.
					SaveResult();
					Finish();
					break;
			}
			// Every item is reported as handled, including ones other than Home.
			return true;
		}
		#endregion

		#region Button clicks
		private void SaveResult()
		{
			Intent intent = new Intent();
			intent.PutExtra(StringTable.GetString2(10151), styleCode);
			intent.PutExtra(StringTable.GetString2(10164), colorCode);
			SetResult(Result.Ok, intent);
		}

		/// <summary>
		/// Back also returns the edited code as an Ok result, so leaving this way never cancels the
		/// change.
		/// </summary>
		public override void OnBackPressed() { SaveResult(); Finish(); }
		#endregion
	}
}
