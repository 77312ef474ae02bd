/*
 * Generates numbered device names for host connections from configured patterns of the form
 * prefix[from-to]suffix, and tracks which sequence numbers are in use. The HostParameters
 * constructor parses the patterns for its connection type through addDevice, recording each
 * prefix, suffix, start number and digit width, and sizes the FreeSlots bit array to the smallest
 * range. TakeFreeSlot claims the lowest clear bit and builds a ParameterSet whose values embed
 * that index plus each start number. ReleaseSlot parses a device name back to its index and clears
 * the bit, so claimed slots stay taken until a matching release.
 */
using System;
using no.gallavo.glink.config;

namespace Glink.Internal
{
    /// <summary>
    /// Carries the device names produced for one claimed slot; only the fields for the owner's
    /// connection type are filled, the rest stay null.
    /// </summary>
    class ParameterSet
    {
        public string DaValue;
        public string DxValue;
        public string DuValue;
        public string PwValue;
        public string DpValue;
        public string DbValue;
        public string LuNameValue;
        public string MainDeviceValue;
        public string AltDeviceValue;
    }

    /// <summary>
    /// Holds the parsed device patterns for one host and connection type, and the slot occupancy
    /// shared by TakeFreeSlot and ReleaseSlot.
    /// </summary>
    class HostParameters
    {
        /// <summary>
        /// Marks a device with no usable range; combineOffset returns it when a width part is
        /// empty, or when no bracket was found, because both widths are then -1.
        /// </summary>
        const int NO_RANGE = -1;
        const int CONNECTION_NONE = 0;

        /* Device indices */
        const int DEVICE_DA = 0;
        const int DEVICE_DX = 1;
        const int DEVICE_DU = 2;
        const int DEVICE_PW = 3;
        const int DEVICE_DP = 4;
        const int DEVICE_DB = 5;
        const int DEVICE_LU = 6;
        const int DEVICE_MAIN = 7;
        const int DEVICE_ALT = 8;

        /// <summary>
        /// Chooses which patterns the constructor parses and which ParameterSet fields TakeFreeSlot
        /// fills: 1 uses the LU name, 2 the main and alt devices, 3 the six ggate devices.
        /// </summary>
        internal int ConnectionType;

        /// <summary>
        /// Per device kind: ds_ is the text before '[', suff_ the text after ']', and no_ the range
        /// start added to each slot index.
        /// </summary>
        string ds_lu;
        string suff_lu;
        int no_lu;
        string ds_main;
        string suff_main;
        int no_main;
        string ds_alt;
        string suff_alt;
        int no_alt;
        string ds_da;
        string suff_da;
        int no_da;
        string ds_dx;
        string suff_dx;
        int no_dx;
        string ds_du;
        string suff_du;
        int no_du;
        string ds_pw;
        string suff_pw;
        int no_pw;
        string ds_dp;
        string suff_dp;
        int no_dp;
        string ds_db;
        string suff_db;
        int no_db;

        /// <summary>
        /// Bit i set means slot i is taken; null when no pattern yields a positive range size,
        /// which disables slot handling.
        /// </summary>
        internal System.Collections.BitArray FreeSlots;

        /// <summary>
        /// Smallest positive range size seen by addDevice, -1 until one is found.
        /// </summary>
        int screenMinBase = -1;

        /* Width of the generated device number, NO_RANGE when no [from-to] range is given */
        int offset_lu = NO_RANGE;
        int offset_main = NO_RANGE;
        int offset_alt = NO_RANGE;
        int offset_da = NO_RANGE;
        int offset_dx = NO_RANGE;
        int offset_du = NO_RANGE;
        int offset_pw = NO_RANGE;
        int offset_dp = NO_RANGE;
        int offset_db = NO_RANGE;

        public HostParameters(Host host, int connectionType)
        {
            ConnectionType = connectionType;
            switch (connectionType)
            {
                case 1:
                    addDevice(DEVICE_LU, host.tn3270LuName);
                    break;
                case 2:
                    addDevice(DEVICE_MAIN, host.tn5250MainDevice);
                    addDevice(DEVICE_ALT, host.tn5250AltDevice);
                    break;
                case 3:
                    addDevice(DEVICE_DA, host.ggateDa);
                    addDevice(DEVICE_DX, host.ggateDx);
                    addDevice(DEVICE_DU, host.ggateDu);
                    addDevice(DEVICE_PW, host.ggatePw);
                    addDevice(DEVICE_DP, host.ggateDp);
                    addDevice(DEVICE_DB, host.ggateDb);
                    break;
            }
            // Slots are limited to the shortest range so every index maps to a number inside every
            // pattern of this connection type.
            if (screenMinBase > 0)
                FreeSlots = new System.Collections.BitArray(screenMinBase);
            else
                FreeSlots = null;
        }

        internal ParameterSet TakeFreeSlot()
        {
            if (FreeSlots == null)
            {
                return null;
            }
            int cur = 0;
            // First fit: scan for the lowest clear bit, so released slots are reused before higher
            // ones.
            while (cur < FreeSlots.Length)
            {
                if (!FreeSlots[cur])
                    break;
                cur++;
            }
            // Every slot is taken.
            if (cur == FreeSlots.Length)
                return null;
            // The slot is claimed before names are built; it stays taken until ReleaseSlot is
            // given a name carrying this index.
            FreeSlots[cur] = true;
            ParameterSet ds = new ParameterSet();
            // Any ConnectionType other than 1, 2 or 3 returns a ParameterSet with every field
            // null.
            switch (ConnectionType)
            {
                case CONNECTION_NONE:
                    break;
                case 1:
                    ds.LuNameValue = getDSdisplay(cur, ds_lu, suff_lu, no_lu, offset_lu);
                    break;
                case 2:
                    ds.MainDeviceValue = getDSdisplay(cur, ds_main, suff_main, no_main, offset_main);
                    ds.AltDeviceValue = getDSdisplay(cur, ds_alt, suff_alt, no_alt, offset_alt);
                    break;
                case 3:
                    ds.DaValue = getDSdisplay(cur, ds_da, suff_da, no_da, offset_da);
                    ds.DxValue = getDSdisplay(cur, ds_dx, suff_dx, no_dx, offset_dx);
                    ds.DuValue = getDSdisplay(cur, ds_du, suff_du, no_du, offset_du);
                    ds.PwValue = getDSdisplay(cur, ds_pw, suff_pw, no_pw, offset_pw);
                    ds.DpValue = getDSdisplay(cur, ds_dp, suff_dp, no_dp, offset_dp);
                    ds.DbValue = getDSdisplay(cur, ds_db, suff_db, no_db, offset_db);
                    break;
            }
            return ds;
        }

        internal void ReleaseSlot(Host host)
        {
            if (FreeSlots != null)
            {
                int cur = -1;
                // Only the first device kind in this fixed order that has a range is parsed, since
                // all patterns share one slot index; ggate kinds are checked before LU, main and
                // alt.
                if (offset_da != NO_RANGE)
                    cur = getWhatDeviceNbr(host.ggateDa, ds_da, suff_da, no_da);
                else if (offset_dx != NO_RANGE)
                    cur = getWhatDeviceNbr(host.ggateDx, ds_dx, suff_dx, no_dx);
                else if (offset_du != NO_RANGE)
                    cur = getWhatDeviceNbr(host.ggateDu, ds_du, suff_du, no_du);
                else if (offset_pw != NO_RANGE)
                    cur = getWhatDeviceNbr(host.ggatePw, ds_pw, suff_pw, no_pw);
                else if (offset_dp != NO_RANGE)
                    cur = getWhatDeviceNbr(host.ggateDp, ds_dp, suff_dp, no_dp);
                else if (offset_db != NO_RANGE)
                    cur = getWhatDeviceNbr(host.ggateDb, ds_db, suff_db, no_db);
                else if (offset_lu != NO_RANGE)
                    cur = getWhatDeviceNbr(host.tn3270LuName, ds_lu, suff_lu, no_lu);
                else if (offset_main != NO_RANGE)
                    cur = getWhatDeviceNbr(host.tn5250MainDevice, ds_main, suff_main, no_main);
                else if (offset_alt != NO_RANGE)
                    cur = getWhatDeviceNbr(host.tn5250AltDevice, ds_alt, suff_alt, no_alt);
                // -1 means the name could not be mapped to a slot, so nothing is cleared.
                if (cur != -1)
                    FreeSlots[cur] = false;
            }
        }

        /// <summary>
        /// Takes the character counts of the from and to parts. Either count 0 gives NO_RANGE;
        /// equal counts give that padding width, e.g. [01-10] gives 2; unequal counts, e.g. [1-100]
        /// with 1 and 3, give 0, meaning no padding. Without brackets both are -1, so the equal
        /// branch returns -1, which is NO_RANGE.
        /// </summary>
        int combineOffset(int offset1, int offset2)
        {
            if (offset1 == 0 || offset2 == 0)
                return -1;
            if (offset1 == offset2)
                return offset1;
            else
                return 0;
        }

        void addDevice(int type, String device)
        {
            String ds = null;
            String suff = null;
            String val = null;
            int max = 0;
            int no = 0;
            int from, to;
            from = to = -1;
            if (device != null)
            {
                // A null or empty device leaves ds and suff null, no at 0 and the offset at
                // NO_RANGE.
                if (device.Length > 0)
                {
                    /* Device id string is ds[from-to]suffix where from-to is used to
                       generate a sequence */
                    ds = String.Empty;
                    int cur = 0;
                    while (cur < device.Length)
                    {
                        if (device[cur] == '[')
                            break;
                        ds += device[cur];
                        cur++;
                    }
                    // No '[' means the whole string becomes the prefix and no range is recorded.
                    if (cur < device.Length)
                    {
                        /* First parse from ... */
                        from = 0;
                        val = String.Empty;
                        // from counts the characters up to '-', giving the width of the start
                        // number; without a '-' this loop consumes the rest of the string.
                        int cur2 = cur + 1;
                        while (cur2 < device.Length)
                        {
                            if (device[cur2] == '-')
                                break;
                            val += device[cur2];
                            from++;
                            cur2++;
                        }

                        // A non-numeric or empty start falls back to 0.
                        try
                        {
                            no = int.Parse(val);
                        }
                        catch (FormatException)
                        {
                            no = 0;
                        }

                        /* Then parse the -to] part */
                        val = String.Empty;
                        to = 0;
                        int cur3 = cur2 + 1;
                        // If ']' is missing, to counts through the end of the string and the
                        // suffix stays empty.
                        for (; cur3 < device.Length; cur3++)
                        {
                            if (device[cur3] == ']')
                                break;
                            val += device[cur3];
                            to++;
                        }

                        int last;
                        try
                        {
                            last = int.Parse(val);
                        }
                        catch (FormatException)
                        {
                            last = 0;
                        }

                        suff = String.Empty;
                        int cur4 = cur3 + 1;
                        while (cur4 < device.Length)
                        {
                            suff += device[cur4];
                            cur4++;
                        }

                        // Inclusive range size: [01-10] gives 10 - 1 + 1 = 10 slots. A reversed
                        // range gives max of zero or less and does not affect the slot count.
                        max = last - no + 1;
                    }
                }
            }

            int offset_val = combineOffset(from, to);

            switch (type)
            {
                case DEVICE_DA:
                    ds_da = ds;
                    suff_da = suff;
                    no_da = no;
                    offset_da = offset_val;
                    break;
                case DEVICE_DX:
                    ds_dx = ds;
                    suff_dx = suff;
                    no_dx = no;
                    offset_dx = offset_val;
                    break;
                case DEVICE_DU:
                    ds_du = ds;
                    suff_du = suff;
                    no_du = no;
                    offset_du = offset_val;
                    break;
                case DEVICE_PW:
                    ds_pw = ds;
                    suff_pw = suff;
                    no_pw = no;
                    offset_pw = offset_val;
                    break;
                case DEVICE_DP:
                    ds_dp = ds;
                    suff_dp = suff;
                    no_dp = no;
                    offset_dp = offset_val;
                    break;
                case DEVICE_DB:
                    ds_db = ds;
                    suff_db = suff;
                    no_db = no;
                    offset_db = offset_val;
                    break;
                case DEVICE_LU:
                    ds_lu = ds;
                    suff_lu = suff;
                    no_lu = no;
                    offset_lu = offset_val;
                    break;
                case DEVICE_MAIN:
                    ds_main = ds;
                    suff_main = suff;
                    no_main = no;
                    offset_main = offset_val;
                    break;
                case DEVICE_ALT:
                    ds_alt = ds;
                    suff_alt = suff;
                    no_alt = no;
                    offset_alt = offset_val;
                    break;
            }
            // Shrinks screenMinBase to the smallest positive range across all devices added.
            if (max > 0)
            {
                if (screenMinBase == -1)
                    screenMinBase = max;
                else
                    screenMinBase = System.Math.Min(screenMinBase, max);
            }
        }

        /// <summary>
        /// Builds the name for slot cur: prefix, then cur + no, left-padded with the string-table
        /// text until at least offset characters long, then the suffix. Example: TERM[01-10]X at
        /// slot 0 gives TERM, then 1 padded toward width 2, then X. With offset NO_RANGE the prefix
        /// is returned unchanged, which may be null.
        /// </summary>
        string getDSdisplay(int cur, string str, string suffix, int no, int offset)
        {
            string display = str;
            if (offset != NO_RANGE)
            {
                if (display == null)
                    display = String.Empty;
                string added_device_number = String.Empty + (cur + no);
                if (offset != 0)
                {
                    while (added_device_number.Length < offset)
                        added_device_number = StringTable.GetString2(23863) + added_device_number;
                }
                display += added_device_number;
                if (suffix != null)
                    display += suffix;
            }
            return display;
        }

        /// <summary>
        /// Inverse of getDSdisplay: drops as many leading characters as the prefix has and as many
        /// trailing as the suffix has, parses the middle and subtracts no to recover the slot
        /// index. Only lengths are used, not the prefix or suffix text. Example: TERM07X with
        /// prefix TERM, suffix X, start 1 gives 7 - 1 = 6.
        /// </summary>
        int getWhatDeviceNbr(string device, string str, string suffix, int no)
        {
            if (device == null)
            {
                return -1;
            }
            if (str != null)
            {
                // A name equal to the bare prefix carries no number.
                if (device.Equals(str))
                    return -1;
            }
            int cur = -1;
            int strLength = str == null ? 0 : str.Length;
            int deviceLength = device.Length;
            int suffixLength = suffix == null ? 0 : suffix.Length;
            if (deviceLength < strLength + suffixLength)
                return -1;
            string number = device.Substring(strLength, deviceLength - suffixLength - strLength);
            if (number != null)
            {
                // An empty middle leaves cur at -1.
                if (number.Length > 0)
                {
                    try
                    {
                        cur = int.Parse(number);
                    }
                    catch (FormatException)
                    {
                        return -1;
                    }
                    cur -= no;
                }
            }
            return cur;
        }
    }
}
