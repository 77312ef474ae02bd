/*
 * Describes one row of a settings list: a header, an option row (choice or toggle), or an
 * attribute row that leads to a colour picker. Each constructor sets the row's kind, its text and
 * the layout resource used to inflate it. Attribute rows also get a slot in a 24-entry mapping
 * table. The static helpers split a packed attribute value into the two colour-table indices used
 * to paint the row.
 */
using System;
using GlinkI;
using no.gallavo.glink;

namespace Glink.Internal
{
    internal class ScreenListEntry
    {
		public enum ListItemKind
        {
            Header = 0,
            Label = Header,
            Choice = 1,
            Navigate = 2,
            Toggle = 3
        }

        /// <summary>
        /// Header rows have the same numeric kind as Label, so a header also compares equal to
        /// Label.
        /// </summary>
        internal ListItemKind Kind;
        internal string Text;
        internal int Index;
        internal int MappedIndex;

        internal bool IsHighIntensity;
        /// <summary>
        /// Position-to-slot lookup for attribute rows: row index n reads entry n, e.g. index 1
        /// gives slot 4.
        /// </summary>
        private readonly int[] indexMap = new int[] { 0, 4, 2, 6, 8, 12, 10, 14, 16, 20, 18, 22, 1, 5, 3, 7, 9, 13, 11, 15, 17, 21, 19, 23 };
        public int LayoutId = -1;

        public ScreenListEntry(int index, string text, bool isToggle)
        {
            Kind = (isToggle) ? ListItemKind.Toggle : ListItemKind.Choice;
            this.Index = index;
            Text = text;
            LayoutId = (isToggle) ? Resource.Layout.CBoxListLine : Resource.Layout.List4Line;
        }

        public ScreenListEntry(int index, int part)
        {
            Kind = (part < 4) ? ListItemKind.Navigate : ListItemKind.Choice;
            this.Index = index;
            // Indices 12 and above are flagged high intensity; indices 24 or more leave
            // MappedIndex at 0.
            if (index >= 12) IsHighIntensity = true;
            if (index < 24) MappedIndex = indexMap[index];
            // part picks the row text; any value outside 0 to 3 falls through to default.
            switch (part)
            {
                default:
                    Text = StringTable.GetString2(10360);
                    break;
                case 0:
                    Text = Texts.getText(4569);

                    break;
                case 1:
                    Text = Texts.getText(4570);


                    break;
                case 2:
                    Text = Texts.getText(4569) + StringTable.GetString2(7339) + Texts.getText(4571);


                    break;
                case 3:
                    Text = Texts.getText(4570) + StringTable.GetString2(7339) + Texts.getText(4571);
                    break;
            }
            LayoutId = Resource.Layout.SGR;
        }

		public ScreenListEntry(string text)
        {
            Kind = ListItemKind.Header;
            Text = text;
            LayoutId = Resource.Layout.List4Hdr;
        }

		/// <summary>
		/// Uses bits 4 to 6 of the value shifted past the first 16 entries, so colors needs at
		/// least 24 entries.
		/// </summary>
		internal static Android.Graphics.Color ToBrightColor(no.gallavo.glink.ext.Color[] colors, int mappedIndex)
		{
			return new Android.Graphics.Color(colors[get_backlight(mappedIndex)].ToArgb());
		}

		internal static Android.Graphics.Color ToNormalColor(no.gallavo.glink.ext.Color[] colors, int mappedIndex)
		{
			return new Android.Graphics.Color(colors[get_forelight(mappedIndex)].ToArgb());
		}

		/// <summary>
		/// Low four bits, e.g. 0x5A gives 10; get_backlight on 0x5A gives 5 + 16 = 21.
		/// </summary>
		static private int get_forelight(int value)
		{
			return value & 15;
		}

		private static int get_backlight(int value)
		{
			value = (value >> 4 & 7) + 16;
			return value;
		}
	}
}
