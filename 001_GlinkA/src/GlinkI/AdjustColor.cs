/*
 * Adjusts one entry of the shared colour table. It reads the entry's colour into three 0–255
 * channel values and binds one SeekBar to each channel. After every slider move it repaints a
 * sample and the numeric labels. On Back or the Up arrow, keepColor replaces the table entry and
 * sets Result.Ok only when the RGB part differs from the starting colour. Otherwise the activity
 * finishes with its default result and the table untouched.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using no.gallavo.glink;

namespace GlinkI
{
	// Adjusts one colour of the colour table (SharedObjects.colors) with red, green and blue sliders;
	// started by ScreenColors in select mode with the colour number (TOBJID) and its group (LISTMODE).
	// Home or Back keeps the colour; ScreenColors saves the table.
	[Activity(Label = "Adjust colour")]
	public class AdjustColor : Activity
	{
		SharedObjects appData;
		int colorIdx;
		bool background;
		/// <summary>
		/// Current red, green and blue values, indexed the same way as bars and values.
		/// </summary>
		int[] rgb = new int[3];
		/// <summary>
		/// The colour's ARGB when the activity opened; keepColor compares against it to decide
		/// whether anything changed.
		/// </summary>
		int orgArgb;
		SeekBar[] bars = new SeekBar[3];
		TextView[] values = new TextView[3];

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			appData = (SharedObjects)ApplicationContext;
			ScreenColors.ColorTarget target = (ScreenColors.ColorTarget)Intent.GetIntExtra("LISTMODE", (Int32)ScreenColors.ColorTarget.Foreground);
			background = target == ScreenColors.ColorTarget.Background;
			// LISTMODE picks the ColorType (BG, FG_H or FG). From that type and the TOBJID number,
			// ColorCell.GetColorIndex yields the table slot that is read here and written in
			// keepColor.
			colorIdx = ColorCell.GetColorIndex(Intent.GetIntExtra("TOBJID", 0), background ? ColorCell.ColorType.BG : (target == ScreenColors.ColorTarget.ForegroundHighlight ? ColorCell.ColorType.FG_H : ColorCell.ColorType.FG));
			orgArgb = appData.colors[colorIdx].ToArgb();
			// Channels are unpacked by shifting and masking. For example, 0xFF336699 gives red
			// 0x33 (51), green 0x66 (102) and blue 0x99 (153).
			rgb[0] = (orgArgb >> 16) & 0xFF;
			rgb[1] = (orgArgb >> 8) & 0xFF;
			rgb[2] = orgArgb & 0xFF;

			SetContentView(Resource.Layout.AdjColor);

			int[] hdrIds = { Resource.Id.AdjColorHdrR, Resource.Id.AdjColorHdrG, Resource.Id.AdjColorHdrB };
			int[] barIds = { Resource.Id.AdjColorSeekbarR, Resource.Id.AdjColorSeekbarG, Resource.Id.AdjColorSeekbarB };
			int[] valueIds = { Resource.Id.AdjColorValueR, Resource.Id.AdjColorValueG, Resource.Id.AdjColorValueB };
			int[] names = { 1236, 1235, 1237 };	// Red, Green, Blue
			for (int i = 0; i < 3; i++)
			{
				FindViewById<TextView>(hdrIds[i]).Text = Texts.getText(names[i]);
				values[i] = FindViewById<TextView>(valueIds[i]);
				bars[i] = FindViewById<SeekBar>(barIds[i]);
				bars[i].Max = 255;
				bars[i].Progress = rgb[i];
				bars[i].ProgressChanged += progressChanged;
			}
			FindViewById<TextView>(Resource.Id.AdjColorSampleText).Text = Texts.getText(1202);
			showColor();

			ActionBar.Title = Intent.GetStringExtra("TITLE");
			ActionBar.Subtitle = Intent.GetStringExtra("TEXTID");
			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}

		private void progressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
		{
			// The sender's position in bars tells which channel moved, so this one handler serves
			// all three sliders.
			rgb[Array.IndexOf(bars, (SeekBar)sender)] = e.Progress;
			showColor();
		}

		private int argb
		{
			// Alpha is always forced to opaque. The unchecked cast is needed because 0xFF000000 is
			// larger than int.MaxValue.
			get { return unchecked((int)0xFF000000) | (rgb[0] << 16) | (rgb[1] << 8) | rgb[2]; }
		}

		private void showColor()
		{
			for (int i = 0; i < 3; i++)
			{
				values[i].Text = rgb[i].ToString();
			}
			// A background colour is shown behind normal white text, a text colour on background colour 0
			Android.Graphics.Color c = new Android.Graphics.Color(argb);
			Android.Graphics.Color other = new Android.Graphics.Color(appData.colors[background ? 7 : 16].ToArgb());
			// The sample swaps roles with the mode. When editing a background, the edited colour
			// fills the sample and the fixed slot colours the text. When editing a text colour, it
			// is the other way round.
			FindViewById<View>(Resource.Id.AdjColorSampleBG).SetBackgroundColor(background ? c : other);
			FindViewById<TextView>(Resource.Id.AdjColorSampleText).SetTextColor(background ? other : c);
		}

		private void keepColor()
		{
			// Only the low 24 RGB bits are compared, so a difference in alpha alone never counts
			// as a change.
			if ((argb & 0xFFFFFF) != (orgArgb & 0xFFFFFF))
			{
				appData.colors[colorIdx] = no.gallavo.glink.ext.Color.FromArgb(rgb[0], rgb[1], rgb[2]);
				SetResult(Result.Ok);
			}
			Finish();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The action bar's Up arrow acts like Back: both keep the colour and finish.
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				keepColor();
			}
			return true;
		}

		public override void OnBackPressed()
		{
			keepColor();
		}
	}
}
