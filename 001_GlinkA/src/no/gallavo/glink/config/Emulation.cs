/*
 * Holds one profile's terminal-emulation settings and builds the character translation tables the
 * running emulator uses. A static constructor fills the option-definition rows and the shared
 * host-byte table. The first instance indexes those rows by lower-cased name into a static
 * hashtable that every instance uses as its option set. setup runs the base setup, then rebuilds
 * the keyboard tables inpXLP/otpXLP if needed, then checkCharset picks the font and code-page
 * mapping. That mapping is read from a .tbl file once per code page and kept in a static cache.
 * Finally setup either restarts the emulator or re-initialises it.
 */
using Android.Content;
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Glink.Internal;
using no.gallavo.glink.Emulation2;
using no.gallavo.glink.utils;
using System.IO;

namespace no.gallavo.glink.config
{

    /// <summary>
    /// Fields are public so the base Profile option machinery and the emulator can read them
    /// directly; the static members are shared by all instances.
    /// </summary>
    public class Emulation : Profile
    {
        /// <summary>
        /// One row per option: entry 0 is the option name (the lookup key), and the row is 4, 5 or
        /// 7 entries long with null for unused positions.
        /// </summary>
        public static string[][] emuOptionNames;
        /// <summary>
        /// 256 entries indexed by host byte; loadTranslationTable copies it as the starting
        /// hostToUnicode when it builds host-side tables.
        /// </summary>
        public static int[] ebcdicAscii;
        /// <summary>
        /// Static, so every instance shares one index; it is built by the first constructor call,
        /// with keys in lower case.
        /// </summary>
        public static Hashtable emuOptions;

        /* Config Emulation Options */

        public string type;

        /// <summary>
        /// Name part of the keyboard translation file config/xlt_&lt;name&gt;.tbl; empty means
        /// identity translation, and a change from inpXLP_File triggers a reload.
        /// </summary>
        public string xlitFile8 = "";
        public bool autoTabL;
        public bool autoTabH;
        public bool destructBS;
        /// <summary>
        /// Values for captureOnCR.
        /// </summary>
        public const int EMU_CAPTURE_LF = 0;
        public const int EMU_CAPTURE_CR = 1;
        public const int EMU_CAPTURE_BOTH = 2;
        public int captureOnCR;
        public bool captureWrap;
        public bool etxSend;
        public bool noStatusLine;
        public bool formsEnable;
        /// <summary>
        /// Values for tcsEnable.
        /// </summary>
        public const int EMU_TCS_INACTVE = 0;
        public const int EMU_TCS_ENABLE = 1;
        public const int EMU_TCS_IGNORE = 2;
        public int tcsEnable;
        public string formsDir;
        public string formsDir2;
        public bool useSISO;
        public bool allowLcase;
        public bool host8bit;
        public bool UTF8Encoding;
        public bool useDoubleSpace;
        public int initColumns;
        public int initRows;
        public int recallCmdSiz;
        public int shortRecallCmd;

        public string fTCSack = "ESC[C";
        public string fTCSpgof = "ESC[ P";
        public string fTCSnak = "ESC[N";

        public bool vipInitText;
        public bool vipExtStatus;
        public bool vipScrewyForms;
        public bool vipStickyRoll;
        public bool vipNeverUseEM;
        public bool vipAddLFs;
        public bool vipNoStatusLine;
        public bool vipTxRetMode;
        public bool vipInitEcho;
        public bool vipInitRoll;
        public bool vipInitBlock;
        public bool vipNoPrintFF;
        public bool vipSuppressLock;
        public bool vipSpaceSuppress;
        public bool vipAddCRLFs;

        public string vipEnqString = "^";
        public bool vipNLAfterXmit;
        public bool vipSuppressAPCmd;
        public int vipV7200A;
        public bool vipFkeysWithCR;
        public bool vip72LineMode;
        public bool vip77SpaceReplace;
        public string vipAnswerB = "";
        /// <summary>
        /// Values for vipCompat.
        /// </summary>
        public const int VIP_NORMAL_7760 = 0;
        public const int VIP_ITT_COURIER = 1;
        public const int VIP_THOMAS_BOX = 2;
        public int vipCompat;

        public bool dkuBlinkAv;
        public bool dkuBlinkShow;
        public bool dkucud;
        public bool dkucuf;
        public bool dkuExtend;
        public bool dkuNewLine;
        public bool dkuSDPAtt;
        public bool dkuWrap;
        public const int DKU_COLOUR_M = 0;
        public const int DKU_COLOUR_A = 1;
        public const int DKU_COLOUR_B = 2;
        public const int DKU_COLOUR_7 = 3;
        public const int DKU_COLOUR_G = 4;
        public bool dkuSisoPrint;
        public bool dkuWrapTab;
        public string dkuPrtID;
        public int dkuPrtNbc;
        public int dkuPrtNbl;
        public int dkuPrtCps;
        /// <summary>
        /// Values for dkuTermID.
        /// </summary>
        public const int DKU_ID_7107 = 0;
        public const int DKU_ID_7211 = 1;
        public const int DKU_ID_7102 = 2;
        public int dkuTermID;
        public bool dkuExtensions;
        public int dkuRjfChar;
        public bool dkuRJFix;
        public bool dkuInitRoll;
        public bool dkuInitEcho;
        public bool dkuWincom;
        public bool dkuFixAttr;
        public bool dkuTabSendsHT;

        /// <summary>
        /// Indices 0 through 19, assigned once in the static constructor.
        /// </summary>
        public static int EBCDIC_IXLINT;
        public static int EBCDIC_IXLUK;
        public static int EBCDIC_IXLUS;
        public static int EBCDIC_IXLSFI;
        public static int EBCDIC_IXLFR;
        public static int EBCDIC_IXLCFR;
        public static int EBCDIC_IXLAG;
        public static int EBCDIC_IXLIT;
        public static int EBCDIC_IXLDN;
        public static int EBCDIC_IXLSP;
        public static int EBCDIC_IXLSF1;
        public static int EBCDIC_IXLBE;
        public static int EBCDIC_IXLDN1;
        public static int EBCDIC_IXLJAP;
        public static int EBCDIC_IXLBRA;
        public static int EBCDIC_IXLPO;
        public static int EBCDIC_IXLSP1;
        public static int EBCDIC_IXLSPS;
        public static int EBCDIC_IXLAG1;
        public static int EBCDIC_IXLICE;
        public bool ibm3270NXlit;
        public bool ibm3270NoPrint;
        public int numCheck3270;
        public bool ibmTweakData;

        public bool ibmUnlock;
        public bool ibmShowSoSi;
        public bool anywhereOk;
        public bool errToStatBar;
        public bool anyCmdResets;
        public int vtPrintNum;
        public bool vtAddLFs;
        public bool vtInitEcho;
        public bool vtInitRoll;
        public bool vtNo81;
        public bool vtDelToBs;
        public int vtAliasDA;
        public string vtAnswerB = "";
        public bool mtelInitEcho;

        public int sbackMaxPages;        // Maximum # of pages to buffer
        public bool defaultCharset;      // Is fonts == Monospaced, Regular? (Not ISO?) If true, use MONOSPACE
        public bool isoCharset;          // Is fonts == ISO? 
        public string charset;           // Actual value of prefs fonts
        public bool fontIsLatin2;        // Is fonts == Cyrillic, Greek etc?
        /// <summary>
        /// Values checkCharset stores in currCharSet; any other charset name leaves currCharSet at
        /// 0.
        /// </summary>
        public const int GREEK_CHARSET = 1253;
        public const int RUSSIAN_CHARSET = 1251;
        public const int SHIFTJIS_CHARSET = 932;
        public const int GB2312_CHARSET = 936;
        public const int HANGEUL_CHARSET = 949;
        public const int CHINESEBIG5_CHARSET = 950;
        public string ibmCodePage;       // IBM code page (Host only); nn or nnn or nnnn...
        /// <summary>
        /// Static cache of built tables, keyed by table name plus code page (for example
        /// "unicodeToHost500"), so all profiles using one code page share the same arrays.
        /// </summary>
        private static Hashtable xlatHashTable8;
        public short[] hostToUnicode;    // List of unicode codepoints for each hostchar; 512 entries unless double byte character collating sequence codepage, else 65535
        private short[] unicodeToHostTable; // Inverse of hostToUnicode
        private Hashtable unicodeToHostH;// Unicode codepoints beyond the size of unicodeToHostTable
        public bool doubleByteCharset;   // Is hosts CCSID russian, japan, etc; ie. double byte character collating sequence?
        public int currCharSet;          // Which Windows charset corresponds to the font?
        public int[] inpXLP;             // Input  translation table (if set)
        public int[] otpXLP;             // Output translation table (if set)
        /// <summary>
        /// Code page whose tables were last selected; -1 forces the first load, and both doHostCS
        /// and doFontCS compare against and update this one field.
        /// </summary>
        private int currentCodePage = -1;
        /// <summary>
        /// Translation file name currently held in inpXLP/otpXLP; reset to empty when loading fails
        /// so the identity tables are not mistaken for the file's.
        /// </summary>
        string inpXLP_File = "";
        /// <summary>
        /// allowLcase as it was when the tables were last built; the output table is upper-cased
        /// only when allowLcase is false, so a change requires a rebuild.
        /// </summary>
        bool inpXLp_Lc;

        /// <summary>
        /// Relies on the static constructor having filled emuOptionNames; Hashtable.Add throws if
        /// two rows share a name after lower-casing, so option names must be unique.
        /// </summary>
        public Emulation(string name) : base(name)
        {
            // The static constructor sets emuOptions to null, so only the first instance builds
            // the index and later instances reuse it.
            if (emuOptions == null)
            {
                emuOptions = new Hashtable(emuOptionNames.Length);
                for (int i = 0; i < emuOptionNames.Length; i++)
                {
                    emuOptions.Add(emuOptionNames[i][0].ToLower(), emuOptionNames[i]);
                }
            }
            // Assigned before setValue so that the call sees this class's option set.
            options = emuOptions;
            // Passes the field's current value through the base setValue for the "sbackMaxPages"
            // option.
            setValue("sbackMaxPages", sbackMaxPages);
        }

        /// <summary>
        /// Runs once, before the first instance or static member is used, so emuOptionNames,
        /// ebcdicAscii and the cache exist before any constructor needs them.
        /// </summary>
        static Emulation()
        {
            // Exactly 92 rows; every index 0 to 91 is assigned below, and the constructor's loop
            // walks all of them.
            string[][] options = new string[92][];
            options[0]  = new string[]{ StringTable.GetString2(41155), StringTable.GetString2(8128),
                            StringTable.GetString2(41172), null, StringTable.GetString2(7490) };
            options[1]  = new string[]{ StringTable.GetString2(41189), StringTable.GetString2(8081),
                            null, null };
            options[2]  = new string[]{ StringTable.GetString2(41214), StringTable.GetString2(8081),
                            null, null };
            options[3]  = new string[]{ StringTable.GetString2(41239), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[4]  = new string[]{ StringTable.GetString2(41268), StringTable.GetString2(8081),
                            null, null };
            options[5]  = new string[]{ StringTable.GetString2(41301), StringTable.GetString2(8113),
                            StringTable.GetString2(8096), null, StringTable.GetString2(41332), StringTable.GetString2(41337), StringTable.GetString2(41337) };
            options[6]  = new string[]{ StringTable.GetString2(41356), StringTable.GetString2(8113),
                            null, null, StringTable.GetString2(41381) };
            options[7]  = new string[]{ StringTable.GetString2(41386), StringTable.GetString2(8113),
                            StringTable.GetString2(8096), null, null, StringTable.GetString2(41417), null };
            options[8]  = new string[]{ StringTable.GetString2(41440), StringTable.GetString2(8081),
                            null, null };
            options[9]  = new string[]{ StringTable.GetString2(41471), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[10] = new string[]{ StringTable.GetString2(41496), StringTable.GetString2(8128),
                            StringTable.GetString2(8096), null, null, StringTable.GetString2(41523), StringTable.GetString2(41523) };
            options[11] = new string[]{ StringTable.GetString2(41548), StringTable.GetString2(8128),
                            StringTable.GetString2(8096), null, null, StringTable.GetString2(41571), StringTable.GetString2(41571) };
            options[12] = new string[]{ StringTable.GetString2(41594), StringTable.GetString2(8081),
                            null, null };
            options[13] = new string[]{ StringTable.GetString2(41617), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[14] = new string[]{ StringTable.GetString2(41646), StringTable.GetString2(8081),
                            null, null };
            options[15] = new string[]{ StringTable.GetString2(41679), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[16] = new string[]{ StringTable.GetString2(41716), StringTable.GetString2(8081),
                            null, null };
            options[17] = new string[]{ StringTable.GetString2(41747), StringTable.GetString2(8113),
                            StringTable.GetString2(8096), null, null, StringTable.GetString2(41774), null };
            options[18] = new string[]{ StringTable.GetString2(41819), StringTable.GetString2(8128),
                            null, null };
            options[19] = new string[]{ StringTable.GetString2(41844), StringTable.GetString2(8128),
                            null, null };
            options[20] = new string[]{ StringTable.GetString2(41871), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[21] = new string[]{ StringTable.GetString2(41894), StringTable.GetString2(8128),
                            null, null };
            options[22] = new string[]{ StringTable.GetString2(41917), StringTable.GetString2(8128),
                            null, null };
            options[23] = new string[]{ StringTable.GetString2(41942), StringTable.GetString2(8128),
                            null, null };
            options[24] = new string[]{ StringTable.GetString2(41965), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[25] = new string[]{ StringTable.GetString2(41994), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[26] = new string[]{ StringTable.GetString2(42027), StringTable.GetString2(8081),
                            null, null };
            options[27] = new string[]{ StringTable.GetString2(42048), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[28] = new string[]{ StringTable.GetString2(42069), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[29] = new string[]{ StringTable.GetString2(42098), StringTable.GetString2(8081),
                            null, null };
            options[30] = new string[]{ StringTable.GetString2(42125), StringTable.GetString2(8081),
                            null, null };
            options[31] = new string[]{ StringTable.GetString2(42148), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[32] = new string[]{ StringTable.GetString2(42177), StringTable.GetString2(8081),
                            null, null };
            options[33] = new string[]{ StringTable.GetString2(42204), StringTable.GetString2(8081),
                            null, null };
            options[34] = new string[]{ StringTable.GetString2(42235), StringTable.GetString2(8081),
                            null, null };
            options[35] = new string[]{ StringTable.GetString2(42266), StringTable.GetString2(8113),
                            StringTable.GetString2(8096), null, null, StringTable.GetString2(42293), null };
            options[36] = new string[]{ StringTable.GetString2(42312), StringTable.GetString2(8128),
                            null, null, StringTable.GetString2(41381) };
            options[37] = new string[]{ StringTable.GetString2(42337), StringTable.GetString2(8113),
                            null, null, StringTable.GetString2(41332) };
            options[38] = new string[]{ StringTable.GetString2(42364), StringTable.GetString2(8113),
                            null, null, StringTable.GetString2(42391) };
            options[39] = new string[]{ StringTable.GetString2(42398), StringTable.GetString2(8113),
                            null, null, StringTable.GetString2(41332) };
            options[40] = new string[]{ StringTable.GetString2(42425), StringTable.GetString2(8081),
                            null, null };
            options[41] = new string[]{ StringTable.GetString2(42452), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[42] = new string[]{ StringTable.GetString2(42481), StringTable.GetString2(8113),
                            StringTable.GetString2(8096), null, StringTable.GetString2(42510), StringTable.GetString2(42515), StringTable.GetString2(42538) };
            options[43] = new string[]{ StringTable.GetString2(42577), StringTable.GetString2(8081),
                            null, null };
            options[44] = new string[]{ StringTable.GetString2(42602), StringTable.GetString2(8081),
                            null, null };
            options[45] = new string[]{ StringTable.GetString2(42633), StringTable.GetString2(8128),
                            null, null };
            options[46] = new string[]{ StringTable.GetString2(42666), StringTable.GetString2(8081),
                            null, null };
            options[47] = new string[]{ StringTable.GetString2(42699), StringTable.GetString2(8081),
                            null, null };
            options[48] = new string[]{ StringTable.GetString2(42736), StringTable.GetString2(8081),
                            null, null };
            options[49] = new string[]{ StringTable.GetString2(42771), StringTable.GetString2(8081),
                            null, null };
            options[50] = new string[]{ StringTable.GetString2(42806), StringTable.GetString2(8081),
                            null, null };
            options[51] = new string[]{ StringTable.GetString2(42833), StringTable.GetString2(8081),
                            null, null };
            options[52] = new string[]{ StringTable.GetString2(42872), StringTable.GetString2(8081),
                            null, null };
            options[53] = new string[]{ StringTable.GetString2(42905), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[54] = new string[]{ StringTable.GetString2(42936), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[55] = new string[]{ StringTable.GetString2(42967), StringTable.GetString2(8081),
                            null, null };
            options[56] = new string[]{ StringTable.GetString2(43000), StringTable.GetString2(8081),
                            null, null };
            options[57] = new string[]{ StringTable.GetString2(43033), StringTable.GetString2(8081),
                            null, null };
            options[58] = new string[]{ StringTable.GetString2(43072), StringTable.GetString2(8081),
                            null, null };
            options[59] = new string[]{ StringTable.GetString2(43113), StringTable.GetString2(8081),
                            null, null };
            options[60] = new string[]{ StringTable.GetString2(43144), StringTable.GetString2(8081),
                            null, null };
            options[61] = new string[]{ StringTable.GetString2(43181), StringTable.GetString2(8081),
                            null, null };
            options[62] = new string[]{ StringTable.GetString2(43222), StringTable.GetString2(8081),
                            null, null };
            options[63] = new string[]{ StringTable.GetString2(43251), StringTable.GetString2(8113),
                            StringTable.GetString2(8096), null, null, StringTable.GetString2(43278), null };
            options[64] = new string[]{ StringTable.GetString2(43309), StringTable.GetString2(8081),
                            null, null };
            options[65] = new string[]{ StringTable.GetString2(43346), StringTable.GetString2(8081),
                            null, null };
            options[66] = new string[]{ StringTable.GetString2(43381), StringTable.GetString2(8081),
                            null, null };
            options[67] = new string[]{ StringTable.GetString2(43424), StringTable.GetString2(8113),
                            StringTable.GetString2(8096), null, null, StringTable.GetString2(43451), null };
            options[68] = new string[]{ StringTable.GetString2(43506), StringTable.GetString2(8113),
                            null, null, StringTable.GetString2(43539) };
            options[69] = new string[]{ StringTable.GetString2(43544), StringTable.GetString2(8113),
                            null, null, StringTable.GetString2(43581) };
            options[70] = new string[]{ StringTable.GetString2(43584), StringTable.GetString2(8081),
                            null, null };
            options[71] = new string[]{ StringTable.GetString2(43609), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[72] = new string[]{ StringTable.GetString2(43638), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[73] = new string[]{ StringTable.GetString2(43667), StringTable.GetString2(8081),
                            null, null };
            options[74] = new string[]{ StringTable.GetString2(43688), StringTable.GetString2(8081),
                            null, null };
            options[75] = new string[]{ StringTable.GetString2(43715), StringTable.GetString2(8128),
                            null, null };
            options[76] = new string[]{ StringTable.GetString2(43742), StringTable.GetString2(8113),
                            StringTable.GetString2(8096), null, StringTable.GetString2(43769), StringTable.GetString2(43774), null };
            options[77] = new string[]{ StringTable.GetString2(43918), StringTable.GetString2(8081),
                            null, null };
            options[78] = new string[]{ StringTable.GetString2(43951), StringTable.GetString2(8081),
                            null, null };
            options[79] = new string[]{ StringTable.GetString2(43988), StringTable.GetString2(8113),
                            StringTable.GetString2(8096), null, null, StringTable.GetString2(44021), null };
            options[80] = new string[]{ StringTable.GetString2(44078), StringTable.GetString2(8128),
                            StringTable.GetString2(8096), null, StringTable.GetString2(44109), StringTable.GetString2(44116), StringTable.GetString2(44116) };
            options[81] = new string[]{ StringTable.GetString2(44151), StringTable.GetString2(8081),
                            null, null };
            options[82] = new string[]{ StringTable.GetString2(44182), StringTable.GetString2(8081),
                            null, null };
            options[83] = new string[]{ StringTable.GetString2(44211), StringTable.GetString2(8081),
                            null, null };
            options[84] = new string[]{ StringTable.GetString2(44244), StringTable.GetString2(8081),
                            null, null };
            options[85] = new string[]{ StringTable.GetString2(44271), StringTable.GetString2(8081),
                            null, null };
            options[86] = new string[]{ StringTable.GetString2(41120), StringTable.GetString2(8113),
                            null, null, StringTable.GetString2(42510) };
            options[87] = new string[]{ StringTable.GetString2(44304), StringTable.GetString2(8081),
                            null, null };
            options[88] = new string[]{ StringTable.GetString2(44337), StringTable.GetString2(8081),
                            null, null, StringTable.GetString2(37775) };
            options[89] = new string[]{ StringTable.GetString2(44370), StringTable.GetString2(8081),
                            null, null };
            options[90] = new string[]{ StringTable.GetString2(44405), StringTable.GetString2(8128),
                            null, null };
            options[91] = new string[]{ StringTable.GetString2(44414), StringTable.GetString2(8128),
                            null, null };
            // Published only after every row is filled, so the constructor never sees a partly
            // built array.
            emuOptionNames = options;

            // EBCDIC to ASCII mapping...
            ebcdicAscii = new int[] {
                0x00, 0x01, 0x02, 0x03, 0x9c, 0x09, 0x86, 0x7f, 0x97, 0x8d, 0x8e, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f,
                0x10, 0x11, 0x12, 0x13, 0x9d, 0x85, 0x08, 0x87, 0x18, 0x19, 0x92, 0x8f, 0x1c, 0x1d, 0x1e, 0x1f,
                0x80, 0x81, 0x82, 0x83, 0x84, 0x0a, 0x17, 0x1b, 0x88, 0x89, 0x8a, 0x8b, 0x8c, 0x05, 0x06, 0x07,
                0x90, 0x91, 0x16, 0x93, 0x94, 0x95, 0x96, 0x04, 0x98, 0x99, 0x9a, 0x9b, 0x14, 0x15, 0x9e, 0x1a,

                0x20, 0xa0, 0xe2, 0xe4, 0xe0, 0xe1, 0xe3, 0xe5, 0xe7, 0xf1, 0x5b, 0x2e, 0x3c, 0x28, 0x2b, 0x21,
                0x26, 0xe9, 0xea, 0xeb, 0xe8, 0xed, 0xee, 0xef, 0xec, 0xdf, 0x5d, 0x24, 0x2a, 0x29, 0x3b, 0x5e,
                0x2d, 0x2f, 0xc2, 0xc4, 0xc0, 0xc1, 0xc3, 0xc5, 0xc7, 0xd1, 0x7c, 0x2c, 0x25, 0x5f, 0x3e, 0x3f,
                0xf8, 0xc9, 0xca, 0xcb, 0xc8, 0xcd, 0xce, 0xcf, 0xcc, 0x60, 0x3a, 0x23, 0x40, 0x27, 0x3d, 0x22,

                0xd8, 0x61, 0x62, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0xab, 0xbb, 0xf0, 0xfd, 0xfe, 0xb1,
                0xb0, 0x6a, 0x6b, 0x6c, 0x6d, 0x6e, 0x6f, 0x70, 0x71, 0x72, 0xaa, 0xba, 0xe6, 0xb8, 0xc6, 0xa4,
                0xb5, 0x7e, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0xa1, 0xbf, 0xd0, 0xdd, 0xde, 0xae,
                0xa2, 0xa3, 0xa5, 0xb7, 0xa9, 0xa7, 0xb6, 0xbc, 0xbd, 0xbe, 0xac, 0xa6, 0xaf, 0xa8, 0xb4, 0xd7,

                0x7b, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0xad, 0xf4, 0xf6, 0xf2, 0xf3, 0xf5,
                0x7d, 0x4a, 0x4b, 0x4c, 0x4d, 0x4e, 0x4f, 0x50, 0x51, 0x52, 0xb9, 0xfb, 0xfc, 0xf9, 0xfa, 0xff,
                0x5c, 0xf7, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0xb2, 0xd4, 0xd6, 0xd2, 0xd3, 0xd5,
                0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0xb3, 0xdb, 0xdc, 0xd9, 0xda, 0x9f,
            };

            // Left null on purpose; the instance constructor builds it lazily from emuOptionNames.
            emuOptions = null;

            EBCDIC_IXLINT = 0;
            EBCDIC_IXLUK = 1;
            EBCDIC_IXLUS = 2;
            EBCDIC_IXLSFI = 3;
            EBCDIC_IXLFR = 4;
            EBCDIC_IXLCFR = 5;
            EBCDIC_IXLAG = 6;
            EBCDIC_IXLIT = 7;
            EBCDIC_IXLDN = 8;
            EBCDIC_IXLSP = 9;
            EBCDIC_IXLSF1 = 10;
            EBCDIC_IXLBE = 11;
            EBCDIC_IXLDN1 = 12;
            EBCDIC_IXLJAP = 13;
            EBCDIC_IXLBRA = 14;
            EBCDIC_IXLPO = 15;
            EBCDIC_IXLSP1 = 16;
            EBCDIC_IXLSPS = 17;
            EBCDIC_IXLAG1 = 18;
            EBCDIC_IXLICE = 19;

            // Starts empty; loadTranslationTable adds three entries per code page it reads.
            xlatHashTable8 = new Hashtable();
        }

        /// <summary>
        /// Selects 65535-entry tables instead of 512 in loadTranslationTable; for example 930 gives
        /// true and 500 gives false.
        /// </summary>
        public static bool ibmDoubleByteCharset(int codePage)
        {
            switch (codePage)
            {
                case 930:        // These codepages are all the doublebyte characterset collating sequence cps!
                case 933:        // See HostToUnicode.tbl
                case 937:
                case 939:
                case 1364:
                case 1371:
                case 1388:
                case 1390:
                case 1399:
                    return true;
                default:
                    return false;
            }
        }

        /** Load a unicode mapping file. */
        private static String getHostToUnicodeFilename(int codePage)
        {
            // Code page 2000 uses HostToUnicode.tbl from the temp directory when present;
            // otherwise it falls back to the code page 500 file.
            if (codePage == 2000)
            {
                /* special Filename for HostToUnicode.tbl*/
                string codePageFile = Path.GetTempPath() + "HostToUnicode.tbl";
                if (File.Exists(codePageFile))
                {
                    return codePageFile;
                }
                else
                {
                    codePage = 500;
                }
            }
            // For example code page 37 gives fileBase + "config/37_ctow.tbl".
            return Main.fileBase + @"config/" + codePage + "_ctow.tbl";
        }
        /// <summary>
        /// Uses the charset text unchanged, so charset "GREEK" gives fileBase +
        /// "config/GREEK_wtoi.tbl".
        /// </summary>
        private static String getUnicodeToHostFilename(String charset)
        {
            return Main.fileBase + @"config/" + charset + "_wtoi.tbl";
        }

        /// <summary>
        /// Fixed help page path, relative to the application's file base.
        /// </summary>
        public string getHelpName()
        {
            return "config/hlp_emulation.htm";
        }

        /* Load an inpXLP or otpXLP translation table */
        private bool loadXlation(GlinkMain EmulatorHost, String XLPtype, int[] ebcdicToAsciiXLP, int[] asciiToEbcdicXLP)
        {
            // Stays true when XLPtype is null or empty, so both tables are filled with identity
            // mappings.
            bool useIdentityXlation = true;

            if (XLPtype != null)
            {
                if (XLPtype.Length != 0)
                {
                    // For XLPtype "abc" the file read is fileBase + "config/xlt_abc.tbl".
                    var fileWithPath = Main.fileBase + @"config/xlt_" + XLPtype + ".tbl";
                    byte[] data = GlinkPrivileges.readFile(EmulatorHost.codeBase, fileWithPath);
                    // A missing file or one shorter than 512 bytes returns false before either
                    // array is written, so the caller's arrays keep their previous contents.
                    if (data == null || data.Length < 256 * 2)
                    {
                        return false;
                    }

                    // Bytes 0 to 255 form the input table and bytes 256 to 511 the output table;
                    // any bytes beyond 512 are ignored.
                    useIdentityXlation = false;

                    for (int i = 0; i < 256; i++)
                    {
                        ebcdicToAsciiXLP[i] = data[i] & 0xff;
                        // A zero output byte means keep position i unchanged; for example if
                        // data[256+0x41] is 0 then asciiToEbcdicXLP[0x41] becomes 0x41.
                        asciiToEbcdicXLP[i] = (data[i + 256] == 0 ? i : data[i + 256] & 0xff);
                    }
                }
            }

            // No file name was given; set to null (identity) translation...
            if (useIdentityXlation)
            {
                for (int i = 0; i < 256; i++)
                    ebcdicToAsciiXLP[i] = asciiToEbcdicXLP[i] = i;
            }

            // Applies to file tables and identity tables alike; Char.ToUpper follows the current
            // culture, so for example entry 0x61 becomes 0x41.
            if (!allowLcase)   // make sure it's uppercase
            {
                for (int i = 0; i < 256; i++)
                    asciiToEbcdicXLP[i] = Char.ToUpper((char)asciiToEbcdicXLP[i]);
            }

            return true;
        }

        /// <summary>
        /// Called from setup; it rebuilds when the file name changed, when no tables exist yet, or
        /// when allowLcase changed since the last build.
        /// </summary>
        private void checkLoadTranslateTable(GlinkMain main)
        {
            if (inpXLP_File != xlitFile8
                || (inpXLP == null || inpXLp_Lc != allowLcase))
            {
                inpXLP_File = xlitFile8;
                // Fresh arrays are allocated, so any reference to the old inpXLP/otpXLP elsewhere
                // keeps the old tables.
                inpXLP = new int[256];
                otpXLP = new int[256];
                // On failure the arrays are still untouched new arrays, so the second call fills
                // them with identity mappings.
                bool ok = loadXlation(main, xlitFile8, inpXLP, otpXLP);
                if (!ok)
                {
                    // Clearing the name means a non-empty xlitFile8 still differs on the next
                    // setup, so loading the file is tried again then.
                    inpXLP_File = "";
                    loadXlation(main, "", inpXLP, otpXLP);
                }
            }
            // Recorded on every call, including when nothing was reloaded.
            inpXLp_Lc = allowLcase;
        }

        /** Loads the input and output translation tables if necessary. */
        public bool loadKeyboard(GlinkMain main)
        {
            if (inpXLP_File != xlitFile8
                || (inpXLP == null))
            {
                inpXLP_File = xlitFile8;
                if (inpXLP == null)
                {
                    inpXLP = new int[256];
                }
                if (otpXLP == null)
                {
                    otpXLP = new int[256];
                }
                if (!loadXlation(main, xlitFile8, inpXLP, otpXLP))
                {
                    return false;
                }
            }
            return true;
        }

        private void checkCharset()
        {
            // A null charset is treated as the monospace default, and the rest of setup sees that
            // value stored in the field.
            if (charset == null)
                charset = "MONOSPACE";

            // defaultCharset must be settled before doFontCS runs, because doFontCS skips all
            // loading when it is true.
            if (type.Equals(StringTable.GetString2(1287)) || type.Equals(StringTable.GetString2(1296)))
                defaultCharset = false;     // TVI-950 uses only hibit chars available in any font
            else
                defaultCharset = charset == "MONOSPACE";

            fontIsLatin2 = charset.Equals("LATIN2");

            if (charset.Equals("GREEK"))
                currCharSet = GREEK_CHARSET;
            else if (charset.Equals("CYRILLIC"))
                currCharSet = RUSSIAN_CHARSET;
            else if (charset.Equals("GB2312-80") ||
                     charset.Equals("MINGLIU-EXTB"))
                currCharSet = GB2312_CHARSET;
            else if (charset.Equals("CHINESEBIG5") ||
                     charset.Equals("MINGLIU"))
                currCharSet = CHINESEBIG5_CHARSET;
            else if (charset.Equals("HANGEUL"))
                currCharSet = HANGEUL_CHARSET;
            else if (charset.Equals("SHIFTJIS"))
                currCharSet = SHIFTJIS_CHARSET;
            else
                currCharSet = 0;

            // Only a first guess; doHostCS or doFontCS overwrites isoCharset when it goes on past
            // its early return.
            isoCharset = charset.StartsWith("ISO");

            // At most one of these two does any work: doHostCS only for the two host types tested
            // above, and doFontCS only for other types without the default charset.
            doHostCS();
            doFontCS();
        }

        /** Returns the codepage as an integer, skipping leading zeroes if present. */
        public static int codePageInt(string s)
        {
            // A space at position 0 is not cut, so " 500" keeps its leading space (int.Parse
            // allows leading white space).
            int i = s.IndexOf(' ');
            if (i > 0)
            {
                s = s.Substring(0, i);
            }
            // Both Replace calls remove matches anywhere in the string, not only at the start.
            s = s.Replace("ISO", ""); // Remove ISO- prefix, if any.
            s = s.Replace("Cp", ""); // Remove Cp- prefix, if any.
            try
            {
                return int.Parse(s);
            }
            catch
            {
                // If we can't parse the page, something is wrong... just pick ASCII.
            }
            // Any parse failure gives 0, which loadTranslationTable treats as the built-in table
            // without a file.
            return 0;
        }

        /** Parses a hexadecimal string, returning -1 if it can't be parsed. */
        private int hexStringToInt(string str)
        {
            try
            {
                return Int32.Parse(str, NumberStyles.HexNumber);
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// Fallback host character returned by unicodeToHost for any code point the loaded tables
        /// cannot map.
        /// </summary>
        private short NticChar()
        {
            if (type.Equals(StringTable.GetString2(1287)) || type.Equals(StringTable.GetString2(1296)))
                return (short)0x6F;    // TVI-950 uses a lowercase o
            return (short)0x3F;        // all others use a question mark
        }

        /** Returns the 8 bit host char for a unicode codepoint */
        public short unicodeToHost(int c)
        {
            if (defaultCharset)
            {
                return NticChar();       // MONOSPACE; use NTIC char
            }
            // Only the low 16 bits are used, so 0x1F600 is looked up as 0xF600.
            c &= 0xffff;
            if (c < unicodeToHostTable.Length)
            {
                // A zero entry means unmapped, except for code point 0, which returns 0.
                if (unicodeToHostTable[c] == 0 && c > 0)
                {
                    return NticChar();    // Chars NOT available in loaded code page use NTIC char
                }
                return unicodeToHostTable[c];
            }
            // Only 512-entry tables reach here for code points 512 and up; a 65535-entry table
            // sends only 0xFFFF here.
            if (unicodeToHostH.ContainsKey(c))
            {
                return (short)unicodeToHostH[c];
            }
            return NticChar();           // Chars not available in loaded code page use NTIC char
        }

        /** Initializes the host character set mapping. */
        private void doHostCS()
        {
            if (!type.Equals(StringTable.GetString2(1287)) && !type.Equals(StringTable.GetString2(1296)))
                return;

            // ibmCodePage must be set; for example "037" selects code page 37 and its _ctow.tbl
            // file.
            int codePage = codePageInt(ibmCodePage);
            bool changed = codePage != currentCodePage;
            currentCodePage = codePage;
            doubleByteCharset = ibmDoubleByteCharset(codePage);
            // Double-byte code pages clear isoCharset and all others set it, replacing the value
            // checkCharset set.
            isoCharset = !doubleByteCharset;  // Used later to build font name
            if (changed)
            {
                // loadTranslationTable returns false only after building from the file, so changed
                // stays true only for freshly built tables.
                changed = !loadTranslationTable(codePage, getHostToUnicodeFilename(codePage), doubleByteCharset, true);
            }
            if (changed)
            {
                // Freshly loaded tables map 0e/0f (SO/SI) to themselves.
                hostToUnicode[14] = 14;
                // These writes go into the arrays just stored in the cache, so later cache hits
                // for this code page already include them.
                hostToUnicode[15] = 15;
                unicodeToHostTable[14] = 14;
                unicodeToHostTable[15] = 15;
            }
        }

        /** Initializes the host graphics character set mapping. */
        private void doFontCS()
        {
            if (defaultCharset
                || type.Equals(StringTable.GetString2(1287)) || type.Equals(StringTable.GetString2(1296)))
            {
                return;
            }

            // The same charset text supplies both the code page number and the file name, for
            // example "1251" gives 1251 and "config/1251_wtoi.tbl".
            int codePage = codePageInt(charset);
            bool changed = codePage != currentCodePage;
            currentCodePage = codePage;
            isoCharset = true;
            if (changed)
            {
                // Builds single-byte tables that start as identity instead of the host-byte table;
                // the return value is not used.
                loadTranslationTable(codePage, getUnicodeToHostFilename(charset), false, false);
            }
        }

        /** Loads and calculates the translation tables; returns true if they were cached or need no file, false after reading the file. */
        private bool loadTranslationTable(int codePage, String codePageFilename, bool is2Bytes, bool hostTables)
        {
            // 65535 slots cover double-byte host codes; 512 suffices for single-byte pages, and
            // any higher code point goes to unicodeToHostH.
            int maxCharMap = (is2Bytes)? 65535 : 512;
            string key = "hostToUnicode"+codePage;
            hostToUnicode = (short[])xlatHashTable8[key];
            key = "unicodeToHost"+codePage;
            unicodeToHostTable = (short[])xlatHashTable8[key];
            key = "unicodeToHostH"+codePage;
            unicodeToHostH = (Hashtable)xlatHashTable8[key];
            if (hostToUnicode != null && unicodeToHostTable != null && unicodeToHostH != null)
            {
                return true;    // Already cached
            }
            if (unicodeToHostH == null)
            {
                unicodeToHostH = new Hashtable();
            }
            else
            {
                unicodeToHostH.Clear();
            }
            // Slots 256 and up start as 0, which unicodeToHost reads as unmapped until the file
            // fills them.
            unicodeToHostTable = new short[maxCharMap];
            hostToUnicode = new short[maxCharMap];
            for (int i = 0; i < 256; i++)
            {
                hostToUnicode[i] = (hostTables ? (short)ebcdicAscii[i] : (short)i);
            }
            // Builds the inverse of the first 256 entries; if two host bytes map to the same
            // value, the higher byte wins.
            for (int i = 0; i < 256; i++)
            {
                unicodeToHostTable[hostToUnicode[i]] = (short)i;
            }
            // Code page 0 returns with only the built-in mapping and is not added to the cache.
            if (codePage == 0) // Special case: US‑ASCII
            {
                return true;
            }
            try
            {
                // Any exception from here on, including a missing file or a duplicate key in
                // unicodeToHostH, ends reading. The tables built so far are still cached and used.
                StreamReader @in = GlinkPrivileges.openInputStream(null, codePageFilename);
                String line;
                while ((line = @in.ReadLine()) != null)
                {
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    // Blank lines, lines starting with '#', and lines with either of two
                    // string-table prefixes are skipped.
                    if (line.StartsWith("#")
                        || line.StartsWith(StringTable.GetString2(7339))
                        || line.StartsWith(StringTable.GetString2(7725)))
                    {
                        continue;
                    }
                    line = line.Replace('\t', ' ');
                    // Splitting on single spaces means two spaces in a row produce an empty field,
                    // so such a line fails the two-field check.
                    string[] a = line.Split(new char[] { ' ' });
                    if (a.Length != 2)
                    {
                        continue;
                    }
                    // Column 1 is the Unicode code point and column 2 the host code, both in hex.
                    int uni = hexStringToInt(a[0]);
                    int ibm = hexStringToInt(a[1]);
                    if (uni == -1 || ibm == -1)
                    {
                        continue;
                    }
                    // For example, with a 512-entry table the line "20AC 9F" gives uni 8364, which
                    // is stored in unicodeToHostH under 8364, and hostToUnicode[159] becomes 8364.
                    if (uni >= maxCharMap)
                    {
                        unicodeToHostH.Add(uni, (short)ibm);
                        // Entries above 0xFF00 go only into unicodeToHostH, so they never replace
                        // a host-to-Unicode entry.
                        if (uni > 65280)
                        {
                            continue;      // Hack since the C0/C1 ranges (i.e., 80-9f hex) use this range... hack = 65280  0xff00
                        }
                        // Host codes outside the table still map from Unicode but have no reverse
                        // entry.
                        if (ibm < maxCharMap)
                        {
                            hostToUnicode[ibm] = (short)uni;
                        }
                    }
                    else
                    {
                        // A later line for the same code point overwrites the earlier one in both
                        // tables.
                        unicodeToHostTable[uni] = (short)ibm;
                        if (ibm < maxCharMap)
                        {
                            hostToUnicode[ibm] = (short)uni;
                        }
                    }
                }
                @in.Close();
            }
            catch (Exception) {
            }

            // Caching happens even when the file could not be opened, so a failed code page is not
            // retried during this run.
            key = "hostToUnicode"+codePage;
            xlatHashTable8.Add(key, hostToUnicode);
            key = "unicodeToHost"+codePage;
            xlatHashTable8.Add(key, unicodeToHostTable);
            key = "unicodeToHostH"+codePage;
            xlatHashTable8.Add(key, unicodeToHostH);
            // False signals a fresh build, which tells doHostCS to apply its SO/SI entries.
            return false;
        }

        /** Read a raw translation table.  It is a dataX byte[size] */
        public short[] loadTranslateTable(string name, int tableSize)
        {
            short[] xlat = new short[tableSize];
            var fileWithPath = Main.fileBase + @"config/" + name + ".tbl"; ;
            try
            {
                // A missing file and a wrong length both become an IOException, which is passed on
                // to the caller.
                byte[] b = GlinkPrivileges.readFile(glmain.codeBase, fileWithPath);
                if (b == null)
                {
                    throw new System.IO.IOException("*** NOT FOUND: " + fileWithPath);
                }
                if (b.Length != tableSize * 2)
                {
                    throw new System.IO.IOException("*** WRONG SIZE: " + fileWithPath);
                }
                for (int i = 0; i < tableSize; ++i)
                {
                    xlat[i] = (short)((b[i * 2] << 8) | b[i * 2 + 1]);
                }
            }
            catch (System.IO.IOException oioe)
            {
                throw oioe;
            }
            return xlat;
        }

        public void setup(GlinkMain main, bool doRestart)
        {
            // Runs the base Profile setup before this class's own tables and charset are computed.
            base.setup(main, 111);
            // Keyboard tables are built before checkCharset, and the two steps do not depend on
            // each other's results.
            checkLoadTranslateTable(main);
            // Needs type, charset and ibmCodePage to be set; for example, a null type throws when
            // checkCharset compares it.
            checkCharset();

            // make sure we set up the emulator
            if (main.emu != null)
            {
                // Has the emulator changed since last time ?
                bool changed = false;
                // The short name the running emulator reports, compared with type below; no
                // emulator is started here when main.emu is null.
                String emuName = main.emu.emuShort();
                if (type.Equals("tvi950"))
                {
                    if (!emuName.Equals("tvi950"))
                        changed = true;
                }
                if (type.Equals("wyse50"))
                {
                    if (!emuName.Equals("wyse50"))
                        changed = true;
                }
                if (type.Equals("minitel"))
                {
                    if (!emuName.Equals("minitel"))
                        changed = true;
                }
                if (type.Equals("avatar"))
                {
                    if (!emuName.Equals("avatar"))
                        changed = true;
                }
                if (type.Equals("avatar2000"))
                {
                    if (!emuName.Equals("avatar2000"))
                        changed = true;
                }
                if (type.Equals("siemSF8005"))
                {
                    if (!emuName.Equals("siemSF8005"))
                        changed = true;
                }
                // This type maps to a different short name, so a running emulator reporting
                // "tandataTvt220" still counts as a change.
                if (type.Equals("tandataTvt220"))
                {
                    if (!emuName.Equals("n_tdu1116"))
                        changed = true;
                }
                if (type.Equals("tvpc"))
                {
                    if (!emuName.Equals("tvpc"))
                        changed = true;
                }
                if (type.Equals(StringTable.GetString2(41077)))
                {
                    if (!emuName.Equals(StringTable.GetString2(37690)))
                        changed = true;
                }
                if (type.Equals("vip7200"))
                {
                    if (!emuName.Equals("vip7200"))
                        changed = true;
                }
                if (type.Equals(StringTable.GetString2(5857)))
                {
                    if (!emuName.Equals(StringTable.GetString2(41094)))
                        changed = true;
                }
                // Types not listed above never set changed, so for them only doRestart starts a
                // new emulator.
                if (changed || doRestart)
                {
                    // For example type "wyse50" with an emulator reporting "tvi950" replaces
                    // main.emu with a newly started one.
                    main.emu = Emu.emuStart(main);
                }
                else
                {
                    // The same emulator keeps running and only reloads its parameters from this
                    // profile.
                    main.emu.initParams();
                }
            }
        }

        /// <summary>
        /// The base-class entry point never forces a restart; the emulator is replaced only when
        /// its type changed.
        /// </summary>
        public override void setup(GlinkMain main) => setup(main, false);
    }
}
