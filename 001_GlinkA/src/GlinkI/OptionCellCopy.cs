/*
 * Models one row of an options list: a name, display text, an optional header and selection state.
 * Each constructor decides the row kind: a header row becomes Text or Link, a profile row is a
 * Link that carries its profile type, and a name/value row is a Selection whose header is looked
 * up from its name.
 */
using System;
using Glink.Internal;

namespace GlinkI
{
    public class OptionCell
    {
        public enum CellType
        {
            Selection, Text, Link
        }
        public CellType cellType { get; set; }
        public bool paramDisabled { get; set; }
        public string paramName { get; set; }
        public string paramText { get; set; }
        public string paramHdr { get; set; }
        public string paramCurVal { get; set; }
        public int paramSelected { get; set; }
        public string[] paramList { get; set; }
        public int profileType { get; set; }

        public OptionCell(string hdr, bool separator)
        {
            // Name and current value start as empty strings here, whereas the other constructors
            // leave paramCurVal null.
            this.paramName = string.Empty;
            this.paramCurVal = string.Empty;
            this.paramText = hdr;
            // A separator becomes a plain Text cell; any other header becomes a Link.
            this.cellType = separator ? CellType.Text : CellType.Link;
        }


        /// <summary>
        /// paramSelected stays 0 and paramList stays null with this constructor.
        /// </summary>
        public OptionCell(int profileType, string param, string val)
        {
            this.profileType = profileType;
            this.paramName = param;
            this.paramText = val;
            this.cellType = CellType.Link;
        }


        public OptionCell(string param, string val)
        {
            this.paramName = param;
            // The name is compared ordinally, so case-sensitively, against ten table strings in
            // order, and the first match selects its paired header. No match gives an empty
            // header, and a null param throws here.
            this.paramHdr = param.Equals(StringTable.GetString2(998), StringComparison.Ordinal) ? StringTable.GetString2(1015)
                          : param.Equals(StringTable.GetString2(1211), StringComparison.Ordinal) ? StringTable.GetString2(1272)
                          : param.Equals(StringTable.GetString2(1237), StringComparison.Ordinal) ? StringTable.GetString2(1243)
                          : param.Equals(StringTable.GetString2(1331), StringComparison.Ordinal) ? StringTable.GetString2(1338)
                          : param.Equals(StringTable.GetString2(1344), StringComparison.Ordinal) ? StringTable.GetString2(1351)
                          : param.Equals(StringTable.GetString2(1364), StringComparison.Ordinal) ? StringTable.GetString2(1371)
                          : param.Equals(StringTable.GetString2(1398), StringComparison.Ordinal) ? StringTable.GetString2(1403)
                          : param.Equals(StringTable.GetString2(1429), StringComparison.Ordinal) ? StringTable.GetString2(1433)
                          : param.Equals(StringTable.GetString2(1448), StringComparison.Ordinal) ? StringTable.GetString2(1454)
                          : param.Equals(StringTable.GetString2(1469), StringComparison.Ordinal) ? StringTable.GetString2(1474)
                          : string.Empty;
            this.paramText = val;
            // paramList stays null and paramSelected stays 0 until the caller fills them.
            this.cellType = CellType.Selection;
        }
    }
}
