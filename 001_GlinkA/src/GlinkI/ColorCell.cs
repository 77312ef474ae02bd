/*
 * Describes one row of a colour settings list. A row is either a heading or footer with a label,
 * or a colour row with a label, palette index, colour type and checked state. Each constructor
 * stores the row's layout resource in viewId. The static helpers turn a base index and colour type
 * into a position in a palette array and build an Android colour from that entry. For FG_BOTH a
 * flag picks the normal or the highlight foreground slot.
 */
using System.Collections.Generic;
using no.gallavo.glink.ext;

namespace GlinkI
{
    public class ColorCell
    {
        public enum CellType
        {
            List, Hdr, Footer, Link, Switch
        }
        public enum ColorType
        {
		    FG, FG_H, BG, FG_BOTH
        }
		internal string    label;
		internal bool      isChecked;
		internal ColorType colorType;
		internal int       colorIndex;

        public  string[]       paramList;

        /// <summary>
        /// Defaults to Hdr, but every constructor overwrites it.
        /// </summary>
        internal CellType      cellType  = CellType.Hdr;

        public int             viewId     = -1;

		public ColorCell(CellType cellType, string text, int colorIdx, ColorType colorType)
		{
            this.cellType = cellType;
			label      = text;
			colorIndex = colorIdx;
			this.colorType = colorType;
			viewId    = Resource.Layout.CellColor; 
		}
		public ColorCell(CellType cellType, string text, int colorIdx, ColorType colorType, bool paramChecked)
		{
			this.cellType = cellType;
			label      = text;
			colorIndex = colorIdx;
			this.colorType = colorType;
			isChecked  = paramChecked;
			viewId    = Resource.Layout.CellColor;
		}
		/// <summary>
		/// When hdr is false the row is a footer. Both kinds use the heading layout and leave the
		/// colour fields at their defaults.
		/// </summary>
		public ColorCell(string header, bool hdr)
		{
			cellType  = hdr? CellType.Hdr: CellType.Footer;
            label     = header;
            viewId    = Resource.Layout.CellHeading;
		}
		internal static int GetColorIndex(int colorIdx, ColorType colorType)
		{
			// FG and FG_BOTH keep the index, FG_H adds 8 and BG adds 16. For example, index 3
			// gives 3, 11 or 19.
			int color = colorIdx;
			if (colorType == ColorType.BG)
			{
				color = colorIdx + 16;
			}
			else if (colorType == ColorType.FG_H)
			{
				color = colorIdx + 8;
			}
			return color;
		}
		internal static Android.Graphics.Color GetPaletteColor(no.gallavo.glink.ext.Color[] colors, int colorIdx, ColorType colorType, bool getHighlight)
		{
			if (colorType == ColorType.FG_BOTH)
			{
				// FG_BOTH is resolved here because GetColorIndex would leave it unshifted. When
				// getHighlight is true it reads the +8 entry.
				return new Android.Graphics.Color(colors[GetColorIndex(colorIdx, getHighlight? ColorType.FG_H : ColorType.FG)].ToArgb());
			}
            return new Android.Graphics.Color(colors[GetColorIndex(colorIdx, colorType)].ToArgb());
		}
    } 
}
