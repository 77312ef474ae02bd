/*
 * Builds and manages an on-screen bar of function keys. It loads key pages from a toolbar config,
 * sizes the buttons from the screen width and text metrics, and shows either one page at a time
 * behind a page-switch button or all pages stacked. loadConfig must run first: it fills KeyRows
 * and forces loadKeyboard to rebuild. Later loadKeyboard calls rebuild only when
 * doWeNeedToReCalcTheKeySizes reports a change in orientation, keyboard connection or layout
 * setting. Each button's tag holds its index and page, so the click handler can find its FnKey and
 * send a keypress, a string or a macro.
 */
namespace GlinkI
{
	using Android.Graphics;
	using Android.Views;
	using Android.Widget;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	public class FnKeyBar
	{
		/// <summary>
		/// One list of keys per page. CurrentRow is the entry at activePage.
		/// </summary>
		internal List<List<FnKey>> KeyRows;
		internal List<FnKey> CurrentRow;
		private int activePage = 0;
		private bool isPortraitLayout;
		/// <summary>
		/// When true, the next loadKeyboard rebuilds without any checks. loadConfig and
		/// SaveKeysToProfile set it, and loadKeyboard clears it.
		/// </summary>
		private bool stopChangeKeyPageTimer;
		internal bool IsMultiLine = false;
		/// <summary>
		/// Norm width and padding are used in landscape and Alt width and padding in portrait;
		/// preCalcKeyDimensions fills one pair per call. The height and spacing fields are shared
		/// by both.
		/// </summary>
		private int dpNormWidth = 0;
		private int dpAltWidth = 0;
		private int dpNormHeight = 0;
		private int dpNormPadding = 0;
		private int dpAltPadding = 0;
		private int dpVertSpace = 0;
		private int dpNormSpace = 0;
		/// <summary>
		/// Extra pixels added to the default TextView text size, computed as a sixth of that size.
		/// </summary>
		private int vfHigh = 0;
		private GlinkIViewController rootController;
		private float scaleX = 1.0f;
		private float scaleY = 1.0f;
		private List<LinearLayout> vfSwitchLayout = null;
		private int minRadiusInDp = 8;
		/// <summary>
		/// The constructor replaces this with the current culture's decimal separator, which
		/// getScaleFactor converts the config text to.
		/// </summary>
		private System.String dotAsStringDecimalPoint = "\u003f";
		public FnKeyBar(GlinkIViewController rootController)
		{
			this.rootController = rootController;
			dotAsStringDecimalPoint = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
		}

		public void loadConfig(no.gallavo.glink.config.ToolBar toolbar)
		{
			isPortraitLayout = rootController.portraitMode;
			KeyRows = FnKey.LoadKeyPages(toolbar);
			activePage = 0;
			CurrentRow = KeyRows[activePage];
			stopChangeKeyPageTimer = true;
			loadKeyboard(false);
		}

		internal void SaveKeysToProfile(no.gallavo.glink.GlinkMain parent, no.gallavo.glink.config.ToolBar toolbar)
		{
			// The template name is kept while the value map is rebuilt from scratch.
			string templateName = toolbar.templateName;
			toolbar.values.Clear();
			toolbar.templateName = templateName;
			// Only non-empty pages advance this counter, so empty pages are dropped and later ones
			// renumbered; pages holding 3, 0 and 2 keys are saved as config pages 0 and 1.
			int page = -1;
			for (int p = 0; p < KeyRows.Count(); p++)
			{
				if (KeyRows[p].Count() > 0)
				{
					page++;
				}
				else
				{
					continue;
				}
				var g = 0;
				for (; g < KeyRows[p].Count(); g++)
				{
					toolbar.values.Add(FnKey.GetConfigKey(page) + g, KeyRows[p][g].ToConfigString());
				}
			}
			toolbar.Changed(true);
			toolbar.saveProfile(parent);
			stopChangeKeyPageTimer = true;
		}

		/// <summary>
		/// Maps the multiLineTB setting to a wide-layout flag. 3 is treated as 0; on a non-iPad, 0
		/// follows portrait mode; on iPad, 0 and 1 are wide; on a non-iPad, only 1 is. For example,
		/// on a phone in landscape the value 3 gives false.
		/// </summary>
		private bool isWideLayout(int switchValue)
		{
			if (switchValue == 3)
			{
				switchValue = 0;
			}
			if ((GlinkIViewController.iPad == false) && (switchValue == 0))
			{
				return rootController.portraitMode;
			}
			bool wide;
			if (GlinkIViewController.iPad)
			{
				wide = switchValue < 2;
			}
			else
			{
				wide = switchValue == 1;
			}

			return wide;
		}

		/// <summary>
		/// The checks run in order: a null config returns false, the forced flag or an orientation
		/// change returns true, and otherwise the answer depends on the wide setting and keyboard
		/// state.
		/// </summary>
		private bool doWeNeedToReCalcTheKeySizes()
		{
			if (rootController.glinkControl.glmain.config == null)
			{
				return false;
			}
			bool switchToolbar = isWideLayout(rootController.glinkControl.glmain.config.screen.multiLineTB);
			if (stopChangeKeyPageTimer) return true;
			if (rootController.portraitMode != isPortraitLayout) return true;
			//Should we switch to wide toolbar?
			if (switchToolbar == false && (IsMultiLine == false)) return false;
			if (switchToolbar == false && (IsMultiLine == true)) return true;
			//Should we switch to narrow toolbar?
			if (rootController.isKeyboardConnected)
			{
				if (GlinkIViewController.iPad == false || isPortraitLayout == false)
				{
					if (IsMultiLine == true)
					{
						return true;
					}
				}
			}
			// Without a keyboard, a single-line bar is rebuilt so it can become stacked.
			if (rootController.isKeyboardConnected == false)
			{
				if (IsMultiLine == false)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns 1.0 for null or empty text, for text that fails to parse, and for values outside
		/// 0.2 to 5; text that parses as 6 also gives 1.0.
		/// </summary>
		private float getScaleFactor(string fieldValue)
		{
			float scaleFactorAsFloat = 1.0f;
			/*
			* Support for other Android languages where decimal decimalsymbol is comma
			*/
			if (fieldValue != null && fieldValue.Length > 1)
			{
				// Values longer than one character that lack the culture separator get either of
				// two alternative separators from the string table replaced by it.
				if (!fieldValue.Contains(dotAsStringDecimalPoint))
				{
					if (fieldValue.Contains(Glink.Internal.StringTable.GetString2(1440)))
					{
						fieldValue = fieldValue.Replace(Glink.Internal.StringTable.GetString2(1440), dotAsStringDecimalPoint);
					}
					else
					{
						fieldValue = fieldValue.Replace(Glink.Internal.StringTable.GetString2(2166), dotAsStringDecimalPoint);
					}
				}
			}
			if (fieldValue != null && (fieldValue.Length > 0))
			{
				try
				{
					scaleFactorAsFloat = float.Parse(fieldValue);
				}
				catch (System.Exception)
				{
					scaleFactorAsFloat = 1.0f;
				}

				if (scaleFactorAsFloat < 0.2f || (scaleFactorAsFloat > 5.0f))
				{
					scaleFactorAsFloat = 1.0f;
				}
			}

			return scaleFactorAsFloat;
		}

		private int calcTextViewTextWidth(Android.Text.TextPaint paint, System.String text2Measure)
		{
			int width = (int)paint.MeasureText(text2Measure);
			return width;
		}

		/// <summary>
		/// For example, a phone 1200 px wide gives a width of 1200/12 - 4 = 96 and a total of 96 +
		/// 11 * 100 = 1196, so the padding is 2 on each side. The padding uses the unscaled width,
		/// and scaleX applies only afterwards.
		/// </summary>
		private void preCalcKeyDimensions(ref int dpWidth, ref int horizontalPadding)
		{
			scaleX = getScaleFactor(rootController.glinkControl.glmain.config.toolbar.buttonScaleX);
			scaleY = getScaleFactor(rootController.glinkControl.glmain.config.toolbar.buttonScaleY);
			var ourpaint = new Android.Widget.TextView(rootController);
			vfHigh = ((int)ourpaint.TextSize) / 6;
			// Keeps the enlarged text size from going below zero.
			if ((ourpaint.TextSize + vfHigh) < 0)
			{
				vfHigh = (int)(-ourpaint.TextSize);
			}
			//radius for rounded corner
			minRadiusInDp = (int)ourpaint.TextSize / 4;
			ourpaint.SetTextSize(Android.Util.ComplexUnitType.Px, ourpaint.TextSize + vfHigh);
			// The key width never drops below the measured width of this sample label.
			int minWidth = calcTextViewTextWidth(ourpaint.Paint, "M-F");
			if (GlinkIViewController.iPad)
			{
				// The key height is taken from the measured width of a short label, scaled later
				// by scaleY.
				dpNormHeight = calcTextViewTextWidth(ourpaint.Paint, "F10");
			}
			else
			{
				dpNormHeight = calcTextViewTextWidth(ourpaint.Paint, "F9");
			}

			if (GlinkIViewController.iPad)
			{
				/* These should not depend directly on density, but rather
				* be scaled with scale factors linked to density
				*/
				dpNormSpace = 8;
			}
			else
			{
				dpNormSpace = 4;
			}

			if (GlinkIViewController.iPad)
			{
				dpVertSpace = 8;
			}
			else
			{
				dpVertSpace = 4;
			}

			Android.Graphics.Point point = new Android.Graphics.Point();
			rootController.WindowManager.DefaultDisplay.GetSize(point);
			int screenWidth = point.X;
			// Sizes the keys so twelve fit across the screen with their gaps.
			dpWidth = screenWidth / 12 - (dpNormSpace);
			if (dpWidth < minWidth)
			{
				dpWidth = minWidth;
			}

			int estTotWidth = (dpWidth + (11 * (dpWidth + (dpNormSpace))));
			horizontalPadding = screenWidth > estTotWidth ? (screenWidth - estTotWidth) / 2 : 4;
			dpWidth = (int)(dpWidth * scaleX);
			dpNormHeight = (int)(dpNormHeight * scaleY);
		}

		/// <summary>
		/// switchToolbar is true only when the page-switch button is pressed; it forces a rebuild
		/// and moves to the next page.
		/// </summary>
		public void loadKeyboard(bool switchToolbar)
		{
			if (stopChangeKeyPageTimer == false)
			{
				if (switchToolbar == false)
				{
					if (doWeNeedToReCalcTheKeySizes() == false) return;
				}
			}
			stopChangeKeyPageTimer = false;
			isPortraitLayout = rootController.portraitMode;
			if (isPortraitLayout)
			{
				// Portrait writes the Alt fields and landscape the Norm fields; addButton reads
				// the pair that matches isPortraitLayout.
				preCalcKeyDimensions(ref dpAltWidth, ref dpAltPadding);
			}
			else
			{
				preCalcKeyDimensions(ref dpNormWidth, ref dpNormPadding);
			}

			// Stacked mode needs the wide setting, and then either an iPad in portrait or no
			// connected keyboard; on a phone, only the missing keyboard matters.
			bool switchToolbar1 = isWideLayout(rootController.glinkControl.glmain.config.screen.multiLineTB);
			if (switchToolbar1 == false)
			{
				IsMultiLine = false;
			}
			else if (GlinkIViewController.iPad)
			{
				IsMultiLine = isPortraitLayout || rootController.isKeyboardConnected == false;
			}
			else
			{
				IsMultiLine = rootController.isKeyboardConnected == false;
			}

			if (switchToolbar)
			{
				// With one page or none, switching returns after recomputing sizes without
				// rebuilding the views.
				if (KeyRows.Count <= 1) return;
				activePage++;
				if (activePage >= KeyRows.Count)
				{
					activePage = 0;
				}
				CurrentRow = KeyRows[activePage];
			}

			((ViewGroup)rootController.fnkeylayout).RemoveAllViews();
			if (vfSwitchLayout == null)
			{
				vfSwitchLayout = new List<LinearLayout>();
			}
			else
			{
				vfSwitchLayout.Clear();
			}

			// Every page is built even in single-line mode, where only the active page is
			// attached.
			for (int page = 0; page < KeyRows.Count; page++)
			{
				LinearLayout ll = new LinearLayout(rootController);
				vfSwitchLayout.Insert(page, ll);
				/*add page switch button for panel*/
				if (IsMultiLine == false)
				{
					addLastButton(vfSwitchLayout[page]);
				}

				int n = KeyRows[page].Count;
				// When stacked, only the last row gets a bottom margin.
				bool cont = (IsMultiLine == false) || (page == (KeyRows.Count - 1));
				for (int i = 0; i < n; i++)
				{
					addButton(i, i == (n - 1), page, cont, vfSwitchLayout[page], KeyRows[page][i]);
				}
			}

			/*Build toolbar layout*/
			if (IsMultiLine)
			{
				int i1 = 0;
				for (; i1 < vfSwitchLayout.Count; i1++)
				{
					((ViewGroup)rootController.fnkeylayout).AddView(vfSwitchLayout[i1]);
				}
			}
			else
			{
				((ViewGroup)rootController.fnkeylayout).AddView(vfSwitchLayout[activePage]);
			}
		}

		private void addButton(int index, bool lastInRow, int page, bool contNewLine, LinearLayout ll, FnKey fnKey)
		{
			TextView tv = new TextView(rootController);
			int vfHigh1 = this.vfHigh;
			bool hasLeadingColon;
			// A leading colon marks a double-width key and is removed from the label.
			if (fnKey.Action.StartsWith("\u003a"))
			{
				hasLeadingColon = true;
			}
			else
			{
				hasLeadingColon = false;
			}
			string s;
			if (hasLeadingColon == true)
			{
				s = fnKey.Action.Substring(1);
			}
			else
			{
				s = fnKey.Action;
			}
			string text = s;
			// Single-character labels get a further fifth of the text size.
			if (text.Length == 1)
			{
				vfHigh1 += (int)tv.TextSize / 5;
			}
			tv.SetTextSize(Android.Util.ComplexUnitType.Px, tv.TextSize + vfHigh1);
			// The low bits hold the index and the bits from 16 up hold the page, which
			// fnKeyClickListener unpacks.
			tv.Tag = (index | (page << 16));
			var sd = new Android.Graphics.Drawables.GradientDrawable();
			sd.SetCornerRadius(minRadiusInDp);
			sd.SetColor(Android.Graphics.Color.Black.ToArgb());
			sd.SetStroke(1, Android.Graphics.Color.DarkGray);
			tv.Background = sd;
			tv.SetText(text, Android.Widget.TextView.BufferType.Normal);
			tv.SetTextColor(Android.Graphics.Color.White);
			tv.Gravity = (Android.Views.GravityFlags.Center);
			tv.Click += fnKeyClickListener;
			int dim = calcTextViewTextWidth(tv.Paint, text + "M");
			int k = (hasLeadingColon ? (2 * dpAltWidth) : dpAltWidth);
			int l = (hasLeadingColon ? (2 * dpNormWidth) : dpNormWidth);
			// If the label plus one M is narrower than the key width, the button takes the key
			// width. Otherwise the text shrinks one pixel at a time until it fits or drops below 5
			// px. For example, with a key width of 96 a label measuring 120 shrinks until it
			// measures under 96.
			do
			{
				if (isPortraitLayout)
				{
					if (dim < k)
					{
						dim = k;
						break;
					}
				}
				else if (dim < l)
				{
					dim = l;
					break;
				}

				if (tv.TextSize < 5.0f)
				{
					break;
				}
				tv.SetTextSize(Android.Util.ComplexUnitType.Px, tv.TextSize - 1);
				dim = calcTextViewTextWidth(tv.Paint, text + "M");
			}
			while (true);
			//got enough space for the button
			if (hasLeadingColon)
			{
				int dim2;
				if (isPortraitLayout)
				{
					dim2 = (2 * dpAltWidth) + dpNormSpace;
				}
				else
				{
					dim2 = (2 * dpNormWidth) + dpNormSpace;
				}
				dim = dim2;
			}
			ViewGroup.LayoutParams paramsButton = new ViewGroup.LayoutParams(dim, dpNormHeight);
			LinearLayout.LayoutParams paramsLL = new LinearLayout.LayoutParams(paramsButton);
			// The first button in a row gets the side padding and the others the normal gap; only
			// the last one gets a right margin.
			int c = (index == 0) ? (isPortraitLayout ? dpAltPadding : dpNormPadding) : (dpNormSpace);
			paramsLL.SetMargins(c, dpVertSpace, (lastInRow) ? (dpNormSpace) : (0), (contNewLine) ? (dpVertSpace) : (0));
			tv.LayoutParameters = (paramsLL);
			((ViewGroup)ll).AddView(tv);
		}

		/// <summary>
		/// Adds the square page-switch button that leads each single-line row, sized to the key
		/// height on both sides.
		/// </summary>
		private void addLastButton(LinearLayout ll)
		{
			ImageButton imageButton = new ImageButton(rootController);
			((ImageView)imageButton).SetImageResource(2130837525);
			((View)imageButton).SetBackgroundColor(Android.Graphics.Color.Gray);
			((View)imageButton).Click += fnKeySwitchPageListener;
			ViewGroup.LayoutParams paramsButton = new ViewGroup.LayoutParams(dpNormHeight, dpNormHeight);
			LinearLayout.LayoutParams paramsLL = new LinearLayout.LayoutParams(paramsButton);
			paramsLL.SetMargins((isPortraitLayout) ? (dpAltPadding) : (dpNormPadding), dpVertSpace, dpNormSpace, 0);
			((View)imageButton).LayoutParameters = (paramsLL);
			((ViewGroup)ll).AddView(imageButton);
		}

		private void fnKeySwitchPageListener(object sender, System.EventArgs e)
		{
			loadKeyboard(true);
		}

		private void fnKeyClickListener(object sender, System.EventArgs e)
		{
			int tagValue = (int)((Android.Views.View)((Android.Widget.TextView)sender)).Tag;
			// Takes the low eight bits as the index and the bits above 16 as the page.
			int index = tagValue & 255;
			int page = tagValue >> 16;
			// Key code 196 sends nothing: if no button is stored in previouslyPressedbutton, this
			// button turns red and is stored there.
			if (KeyRows[page][index].KeyCode == 196)
			{
				System.Boolean sendInputAsString = (rootController.previouslyPressedbutton == null);
				rootController.setUnArmCapsLock();
				if (sendInputAsString)
				{
					((Android.Widget.TextView)sender).SetTextColor(Color.Red);
					rootController.previouslyPressedbutton = (Android.Widget.TextView)sender;
				}

				return;
			}
			/*restore the unarmed capslock key to white at first*/
			rootController.setUnArmCapsLock();
			// Code 195 types Extra as plain input, -2 runs Extra as a macro, and any other code is
			// sent as a simulated key press.
			if (KeyRows[page][index].KeyCode == 195)
			{
				/*Send input to the device as if typed in, rather than as special
				* function. This is a bit slower in the case the device can not receive
				* this in fast mode.
				*/
				rootController.sendInputAsString(KeyRows[page][index].Extra);
			}
			else if (KeyRows[page][index].KeyCode == -2)
			{
				/*A key recorded by RecordMacro: play its macro*/
				rootController.glinkControl.glmain.emu.processMacro(KeyRows[page][index].Extra);
			}
			else
			{
				/*Send button as function*/
				rootController.simulateKeyPress(KeyRows[page][index].KeyCode);
			}
		}
	}
}
