/*
 * Copies a set of controller and graphics values into private fields of ViewStateSync and later
 * writes them back, with one private Sync routine serving both directions through a shared flag.
 * Restore sets the flag to read live values in, and Capture sets it to write the saved values out.
 * Capture also raises the graphics font size by one when the saved orientation or portrait flag
 * differs from the live controller. IndexedValue is a plain holder pairing an integer index with
 * an untyped value.
 */
using System;


namespace Glink.Internal
{
	/// <summary>
	/// The constructor stores both arguments as given; the value may be null.
	/// </summary>
	internal class IndexedValue
	{
		internal int Index;

		internal object Value;

		internal IndexedValue(int index, object value)
		{
			this.Index = index;
			this.Value = value;
		}
	}

	internal class ViewStateSync
	{
		private string savedSubtitle;

		private bool savedControllerFlag1;

		private bool savedControllerFlag2;

		private bool savedControllerFlag3;

		private bool savedControllerFlag4;

		private bool reservedFlag;

		private bool savedControllerFlag5;

		private bool savedOrientationFlag;

		private bool savedPortraitMode;

		private int cursorColumn;

		private int cursorRow;

		private float charHeight;

		private float ascent;

		private float descent;

		private float charWidth;

		private float baseTextSize;

		private float contentScaleX;

		private float contentScaleY;

		private float defaultScale;

		private float viewWidth;

		private float viewHeight;

		private float contentWidth;

		private float contentHeight;

		private float fixedOffsetY;

		private float fixedOffsetX;

		private float panX;

		private float panY;

		private float touchStartX;

		private float touchStartY;

		private float lastTouchX;

		private float lastTouchY;

		private float drawOffsetX;

		private float drawOffsetY;

		private bool initialized;

		private string cursorText;

		private bool useWhiteCursor;

		/// <summary>
		/// This is the direction flag that every Sync helper reads. True copies controller and
		/// graphics values into these fields, and false copies these fields back out.
		/// </summary>
		private bool readingFromTarget = true;

		/// <summary>
		/// Both sides are passed by ref, so the single list of calls in Sync works for either
		/// direction.
		/// </summary>
		private void SyncInt(ref int local, ref int target)
		{
			if (this.readingFromTarget)
			{
				local = target;
			}
			else
			{
				target = local;
			}
		}

		private void SyncFloat(ref float local, ref float target)
		{
			if (this.readingFromTarget)
			{
				local = target;
			}
			else
			{
				target = local;
			}
		}

		private void SyncBool(ref bool local, ref bool target)
		{
			if (this.readingFromTarget)
			{
				local = target;
			}
			else
			{
				target = local;
			}
		}

		private void SyncString(ref string local, ref string target)
		{
			if (this.readingFromTarget)
			{
				local = target;
			}
			else
			{
				target = local;
			}
		}

		internal void Restore(GlinkI.GlinkIViewController controller, no.gallavo.glinkui.Graphics graphics)
		{
			// Despite the name, true makes Sync read the live controller and graphics state into
			// the saved fields.
			this.readingFromTarget = true;
			this.Sync(controller, graphics);
		}

		internal void Capture(GlinkI.GlinkIViewController controller, no.gallavo.glinkui.Graphics graphics)
		{
			this.readingFromTarget = false;
			bool b;
			// This check runs before Sync. b is true when the saved orientation flag or portrait
			// mode differs from the live controller. For example, a saved portraitMode of false
			// against a live value of true gives b true.
			if (this.savedOrientationFlag == controller.c574f3cd91e0af1cf955cf7800bb0e77b)
			{
				b = !(this.savedPortraitMode == controller.portraitMode);
			}
			else
			{
				b = true;
			}
			bool a = b;
			// This writes every saved value back. A Capture before any Restore writes the field
			// defaults: null, false and zero.
			this.Sync(controller, graphics);
			// FontSize is not among the synced values, so this bump of one is the only change made
			// to it here.
			if (a)
			{
				graphics.FontSize++;
			}
		}

		private void Sync(GlinkI.GlinkIViewController controller, no.gallavo.glinkui.Graphics graphics)
		{
			// Subtitle follows the same direction rule as the ref helpers but is assigned
			// directly.
			if (this.readingFromTarget)
			{
				this.savedSubtitle = controller.ActionBar.Subtitle;
			}
			else
			{
				controller.ActionBar.Subtitle = this.savedSubtitle;
			}
			this.SyncBool(ref this.savedControllerFlag1, ref controller.cb41abe33e865e26a449b91e00371ab46);
			this.SyncBool(ref this.savedControllerFlag2, ref controller.cb0a13a52087cf01b86b8f799e5df6130);
			this.SyncBool(ref this.savedControllerFlag3, ref controller.c4f10e9f3452e7830b033744344fcf570);
			this.SyncBool(ref this.savedControllerFlag4, ref controller.c424cd60489f518ff435bf20cd82b4c63);
			this.SyncBool(ref this.savedControllerFlag5, ref controller.c1cd5a9bad2df1bb4609ffe7a1f92e274);
			// The orientation and portrait flags are only read into the saved fields and are never
			// written back. Capture compares them with the live controller instead of overwriting
			// it.
			if (this.readingFromTarget)
			{
				this.SyncBool(ref this.savedOrientationFlag, ref controller.c574f3cd91e0af1cf955cf7800bb0e77b);
				this.SyncBool(ref this.savedPortraitMode, ref controller.portraitMode);
			}
			// The cursor position, font metrics, scales, sizes, offsets, pan and touch coordinates
			// of graphics are copied one field at a time in the chosen direction.
			this.SyncInt(ref this.cursorColumn, ref graphics.CursorColumn);
			this.SyncInt(ref this.cursorRow, ref graphics.CursorRow);
			this.SyncFloat(ref this.charHeight, ref graphics.CharHeight);
			this.SyncFloat(ref this.ascent, ref graphics.Ascent);
			this.SyncFloat(ref this.descent, ref graphics.Descent);
			this.SyncFloat(ref this.charWidth, ref graphics.CharWidth);
			this.SyncFloat(ref this.baseTextSize, ref graphics.BaseTextSize);
			this.SyncFloat(ref this.contentScaleX, ref graphics.ContentScaleX);
			this.SyncFloat(ref this.contentScaleY, ref graphics.ContentScaleY);
			this.SyncFloat(ref this.defaultScale, ref graphics.DefaultScale);
			this.SyncFloat(ref this.contentWidth, ref graphics.ContentWidth);
			this.SyncFloat(ref this.contentHeight, ref graphics.ContentHeight);
			this.SyncFloat(ref this.fixedOffsetY, ref graphics.FixedOffsetY);
			this.SyncFloat(ref this.fixedOffsetX, ref graphics.FixedOffsetX);
			this.SyncFloat(ref this.panX, ref graphics.PanX);
			this.SyncFloat(ref this.panY, ref graphics.PanY);
			this.SyncFloat(ref this.touchStartX, ref graphics.touchStartX);
			this.SyncFloat(ref this.touchStartY, ref graphics.touchStartY);
			this.SyncFloat(ref this.lastTouchX, ref graphics.lastTouchX);
			this.SyncFloat(ref this.lastTouchY, ref graphics.lastTouchY);
			this.SyncFloat(ref this.drawOffsetX, ref graphics.DrawOffsetX);
			this.SyncFloat(ref this.drawOffsetY, ref graphics.DrawOffsetY);
			this.SyncBool(ref this.initialized, ref graphics.Initialized);
			this.SyncString(ref this.cursorText, ref graphics.CursorText);
			this.SyncBool(ref this.useWhiteCursor, ref graphics.UseWhiteCursor);
		}
	}
}
