/*
 * Emulates a host-driven form store. Bytes from the host pass through HandleConfigCode,
 * TryHandleCommandLetter, ProcessCommandByte and FeedByte. These move the inherited cursorRow
 * through protocol states numbered from 100 upward, and RunStateMachine then performs the action
 * the current state calls for. Names and directories arrive one byte at a time into inputsv2 and
 * inputsv3, become paths under formsDir (and formsDir2 when configured), and are read, written,
 * listed, copied or deleted through GlinkPrivileges. Captured form bytes collect in
 * downloadBuffer, with a checksum byte in checksum mode, and are replayed through WriteByte when
 * the form is requested again; replies decided in ProcessCommandByte are only flagged there and
 * sent by ResendPending.
 */
using System;
using System.IO;
using no.gallavo.glink;
using no.gallavo.glink.utils;

//*****************************************************************************
//
// Forms Emulator
//
//*****************************************************************************

namespace no.gallavo.glink.Emulation2
{
    using StringTable = global::Glink.Internal.StringTable;

    /// <summary>
    /// cursorRow serves both as the escape-sequence stage (0, 1 and 2 in FeedByte) and as the
    /// protocol state; starting the protocol states at 100 keeps the two ranges apart.
    /// </summary>
    public class Forms : Emulator 
    {
        /// <summary>
        /// Protocol states, each one above the previous, from RECV_DELAY_TIME at 100 to REMOVE_FILE
        /// at 115; the code only compares them for equality.
        /// </summary>
        private const int RECV_DELAY_TIME = 100;
        private const int WAIT_ENQ = (RECV_DELAY_TIME + 1);
        private const int WAIT_EOT = (WAIT_ENQ + 1);
        private const int WAIT_ACK1 = (WAIT_EOT + 1);
        private const int WAIT_ACK2 = (WAIT_ACK1 + 1);
        private const int GET_FILE = (WAIT_ACK2 + 1);
        private const int GET_CHECKSUM = (GET_FILE + 1);
        private const int GET_DATA = (GET_CHECKSUM + 1);
        private const int GET_CHECKSUM_2 = (GET_DATA + 1);
        private const int GET_CHECKSUM_3 = (GET_CHECKSUM_2 + 1);
        private const int SEND_DIR = (GET_CHECKSUM_3 + 1);
        private const int SEND_FILES = (SEND_DIR + 1);
        /// <summary>
        /// SEND_EOT (112) is also compared as a raw byte value in fileSendInitByte and
        /// fileSendInit.
        /// </summary>
        private const int SEND_EOT = (SEND_FILES + 1);
        private const int WAIT_CODE = (SEND_EOT + 1);
        private const int SEND_FILESIZE = (WAIT_CODE + 1);
        private const int REMOVE_FILE = (SEND_FILESIZE + 1);
        /// <summary>
        /// Message numbers for ackNak and nakMessage; sendPgofNnnnn and connectionError pass 103,
        /// 113 and 100 as literals, which equal ERR_ACCESS_DENIED, ERR_WRITE_FAILED and
        /// ERR_TCS_DISABLED.
        /// </summary>
        private const int ERR_BAD_COMMAND = 95;
        private const int ERR_NO_DIRECTORY = 96;
        private const int ERR_FILE_EXISTS = 97;
        private const int ERR_NO_FILE = 98;
        private const int ERR_TCS_DISABLED = 100;
        private const int ERR_ACCESS_DENIED = 103;
        private const int ERR_NOT_FOUND = 104;
        private const int ERR_SEND_FAILED = 109;
        private const int ERR_WRITE_FAILED = 113;
        private const int ERR_UNKNOWN = 133;
        /// <summary>
        /// Initial size of the capture buffers and the step by which extendBuffer grows them.
        /// </summary>
        private const int BUFFER_SIZE = 2048;
        /// <summary>
        /// downloadStarted and formLoaded together select FeedByte's mode: started but not loaded
        /// stores host bytes as form data; started and loaded records keystrokes (when recordInput)
        /// and tracks escape sequences.
        /// </summary>
        private bool downloadStarted;
        /// <summary>
        /// Terminator for name and directory fields, taken from the byte that follows config code
        /// 2.
        /// </summary>
        private int delimiter;
        private bool formLoaded;
        /// <summary>
        /// When true, keystrokes during a loaded form are kept in inputBuffer and replayed later;
        /// set by config codes 26 and 27, cleared by 10 and 11.
        /// </summary>
        private bool recordInput;
        /// <summary>
        /// Next free positions, and so fill counts, of inputBuffer and downloadBuffer.
        /// </summary>
        private int inputIndex;
        private int downloadIndex;
        private byte[] inputBuffer;
        private byte[] downloadBuffer;
        /// <summary>
        /// Reply flags consumed by ResendPending: ackPending sends a positive reply,
        /// ackNacPgofPrinted sends ackNak with nakMessage; each is cleared when its reply goes out.
        /// </summary>
        private bool ackPending;
        private bool ackNacPgofPrinted;
        /// <summary>
        /// Cached root-directory info; null means getRootDir must rebuild downloadDir and sep.
        /// </summary>
        private System.IO.FileInfo f;
        private string downloadDir;
        /// <summary>
        /// inputsv3 holds the directory part of a request (config code 8, or the text before a
        /// comma); inputsv2 holds the name part.
        /// </summary>
        private string inputsv3 = string.Empty;
        private string inputsv2 = string.Empty;
        /// <summary>
        /// Message used by ResendPending's ackNak; ackNak resets it to 0 after use.
        /// </summary>
        private int nakMessage = ERR_NO_FILE;
        /// <summary>
        /// Path separator: string-table entry 8555 until getRootDir first runs, then the platform
        /// separator.
        /// </summary>
        private string sep = StringTable.GetString2(8555);

        public Forms(): base() {	
	    }

        /// <summary>
        /// Resolves string-table entry 1440 to a full path once and caches it; that first call also
        /// switches sep to the platform separator, so paths built before and after it may use
        /// different separators.
        /// </summary>
        private string getRootDir() {
            if (f == null) {
                f = new FileInfo(StringTable.GetString2(1440));
                downloadDir = f.FullName;
                sep = Path.DirectorySeparatorChar.ToString();
            }
            return downloadDir;
        }

        /// <summary>
        /// Returns path1 unchanged but drops the cached root and restores the string-table
        /// separator, so the next getRootDir call resolves the root again.
        /// </summary>
        private string newDir(string path1)
        {
            f = null;
            sep = StringTable.GetString2(8555);
            return path1;
        }

        /// <summary>
        /// A null or empty path1 gives root + sep + path2; otherwise path2 is ignored. A path1
        /// starting with entry 1935 is returned as is and clears the root cache. One starting with
        /// entry 61085 or 8555, or with ':' as its second character (as in C:\x), is returned as
        /// is. Anything else is placed under the root.
        /// </summary>
        private string getStringFP(string path1, string path2) {
            if (path1 == null) {
                return getRootDir() + sep + path2;
            }
            if (path1.Length <= 0) {
                return getRootDir() + sep + path2;
            }
            if (path1.StartsWith(StringTable.GetString2(1935))) {
                return newDir(path1);
            }
            // Called before the remaining checks, so sep is already the platform separator when
            // root + sep + path1 is built.
            string root = getRootDir();
            if (path1.StartsWith(StringTable.GetString2(61085))) {
                return path1;
            } else if (path1.StartsWith(StringTable.GetString2(8555))) {
                return path1;
            } else if (path1[1] == ':') {
                return path1;
            }
            return root + sep + path1;
        }

        /// <summary>
        /// Splits on both slash kinds and drops empty, ".." and colon-bearing segments. If nothing
        /// was dropped, the name is returned untouched with its own separators; otherwise the kept
        /// parts are joined with sep. Example: "A/../B" becomes "A" + sep + "B"; ".." alone becomes
        /// the empty string, which getFile still appends after a sep.
        /// </summary>
        private string pathPart(string name) {
            if (name == null) {
                return null;
            }
            string result = null;
            bool changed = false;
            foreach (string part in name.Split('/', '\\')) {
                if (part.Length == 0 || part == ".." || part.IndexOf(':') >= 0) {
                    changed = true;
                    continue;
                }
                result = (result == null) ? part : result + sep + part;
            }
            if (!changed) {
                return name;
            }
            return result ?? string.Empty;
        }

        /// <summary>
        /// Joins the base from getStringFP with the cleaned sub-path and name; a null path3 or
        /// path4 is skipped, an empty one still adds a trailing sep.
        /// </summary>
        private string getFile(string path1, string path2, string path3, string path4) {
            path1 = getStringFP(path1, path2);
            path3 = pathPart(path3);
            path4 = pathPart(path4);
            if (path3 != null) {
                path1 = path1 + sep + path3;
            }
            if (path4 != null) {
                path1 = path1 + sep + path4;
            }
            return path1;
        }

        /// <summary>
        /// Returns a copy with BUFFER_SIZE more bytes; callers grow only when the index has reached
        /// the end, so each growth adds 2048 free slots.
        /// </summary>
        private byte[] extendBuffer(byte[] buf) {
            byte [] tbuf = new byte [(BUFFER_SIZE + buf.Length)];
            Array.Copy(buf, 0, tbuf, 0, (buf.Length));
            return tbuf;
        }

        /// <summary>
        /// Returns inputsv2 with every space removed, one at a time from the left; " A B" becomes
        /// "AB". inputsv2 itself is not changed.
        /// </summary>
        private string stripSpaces() {
            String str = inputsv2;
            int i;
            while ((i = str.IndexOf(' ')) >= 0) {
                if (i > ((str.Length))) {
                    str = str.Substring(0, (i));
                } else {
                    if (i == 0) {
                        str = str.Substring((i + 1));
                    } else {
                        str = str.Substring(0, (i)) + str.Substring((i + 1));
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Full path of the current form in dir: base entry 61090, sub-path inputsv3, and the name
        /// inputsv2 without spaces.
        /// </summary>
        private string stringGetFile(string dir) {
            return getFile(dir, StringTable.GetString2(61090), inputsv3, stripSpaces());
        }

        /// <summary>
        /// Deletes a companion file. tk is cut at its first dot; in checksum mode entry 61097 and
        /// the third character of the old extension are appended, otherwise entry 61104. Then s +
        /// sep + that name is deleted. Example in checksum mode: "AB.xyz" gives "AB" + entry 61097
        /// + 'z'. A name without a dot deletes nothing.
        /// </summary>
        private void dirCreate(string s, string tk) {
            int i = tk.IndexOf('.');
            if (i < 0) {
                return;
            }
            string suffix = tk.Substring(i + 1);
            tk = tk.Substring(0, i);
            if (checkSumMode) {
                tk = tk + StringTable.GetString2(61097);
                if (suffix.Length >= 3) {
                    tk = tk + suffix[2];
                }
            } else {
                tk = tk + StringTable.GetString2(61104);
            }
            GlinkPrivileges.deleteFile((host.server), s + sep + tk, StringTable.GetString2(61109));
        }

        /// <summary>
        /// Copies the current form between the form directories: copyToPC copies formsDir2 into
        /// formsDir, otherwise formsDir into formsDir2. The companion file beside the destination
        /// is deleted first through dirCreate, and copyFile's result is returned.
        /// </summary>
        private bool copyPgofFile(bool copyToPC) {
            String file;
            String file2;
            if (copyToPC) {
                file = stringGetFile(host.config.emu.formsDir2);
                file2 = stringGetFile(host.config.emu.formsDir);
            } else {
                file = stringGetFile(host.config.emu.formsDir);
                file2 = stringGetFile(host.config.emu.formsDir2);
            }
            dirCreate(file2, stripSpaces());
            return GlinkPrivileges.copyFile((host.server), file, file2, StringTable.GetString2(61109));
        }

        /// <summary>
        /// Returns true when the checksum matches, and always outside checksum mode. The low five
        /// bits of got must equal (tot + tot/64) mod 32. Example: tot 197 gives 197 + 3 = 200 and
        /// 200 &amp; 31 = 8, so any got whose low five bits are 8, such as 40, passes.
        /// </summary>
        private bool checkSumBAD(int tot, int got) {
            if (!checkSumMode) return true;
            if ((got & 0x1f) == ((tot + (tot >> 6)) & 0x1f)) return true;
            return false;
        }

        /// <summary>
        /// Verifies a stored form and replays it through WriteByte. The last byte is checked
        /// against the 8-bit sum of the others. In checksum mode, bytes 0 to Length-8 are written;
        /// outside it, len++ keeps one more byte. Example: a 20-byte buffer writes indices 0..12 in
        /// checksum mode and 0..13 otherwise.
        /// </summary>
        private bool readTextStr() {
            int total = 0;
            int len = downloadBuffer.Length;
            for (int i = 0; i <= (len - 2); i++) {
                total = total + (downloadBuffer[i] & 0xff);
            }
            if (checkSumBAD((total & 0xff), (downloadBuffer[(len - 1)] & 0xff))) {
                if (!checkSumMode) {
                    len++;
                }
                len -= 8;
                for (int i = 0; i <= len; i++) {
                    WriteByte(downloadBuffer[i] & 0xff);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs when a WAIT_EOT name ends and tries to serve the form from storage. The lookup
        /// order is formsDir, then a copy from formsDir2 into formsDir followed by a re-read, then
        /// formsDir2 directly if the copy fails.
        /// </summary>
        private void fileGetInit() {
            String FN = stringGetFile(host.config.emu.formsDir);
            downloadBuffer = GlinkPrivileges.readFile(host.server, FN, StringTable.GetString2(61109));
            if (downloadBuffer == null) {
                if (host.config.emu.formsDir2 != null) {
                    if (copyPgofFile(true)) {
                        downloadBuffer = GlinkPrivileges.readFile((host.server), FN, StringTable.GetString2(61109));
                    }
                    else {
                        FN = stringGetFile(host.config.emu.formsDir2);
                        downloadBuffer = GlinkPrivileges.readFile((host.server), FN, StringTable.GetString2(61109));
                    }
                }
            }
            // A stored form that fails its checksum is deleted from whichever directory FN last
            // named, status 699 is raised, and control falls through to the not-found handling.
            if (downloadBuffer != null) {
                if (readTextStr()) {
                    // Only outside checksum mode is the host told, with entry 61122 plus the name,
                    // that the form was served locally.
                    if (!checkSumMode) {
                        host.com.comSendStr((StringTable.GetString2(61122) + inputsv2));
                        flushComms();
                    }
                    return;
                } else {
                    bool res = GlinkPrivileges.deleteFile((host.server), FN, StringTable.GetString2(61109));
                    host.status.setError(699, true);
                }
            }
            // Not found or damaged: in checksum mode, capture is armed with formLoaded set, so
            // FeedByte records keystrokes rather than form data; otherwise entry 61137 plus the
            // name is sent to the host.
            if (checkSumMode) {
                downloadStarted = true;
                formLoaded = true;
                inputIndex = 0;
                if (recordInput) {
                    inputBuffer = new byte[BUFFER_SIZE];
                }
            } else {
                host.com.comSendStr((StringTable.GetString2(61137) + inputsv2));
                flushComms();
            }
        }

        /// <summary>
        /// Runs when a WAIT_ACK1 name ends. It starts capturing form bytes into a fresh
        /// downloadBuffer and deletes the name's companion files in formsDir and, when set,
        /// formsDir2. cursorRow is reset here because that ProcessCommandByte branch does not reset
        /// it.
        /// </summary>
        private void fileGetFinish() {
            cursorRow = 0;
            downloadStarted = true;
            formLoaded = false;
            downloadBuffer = new byte[BUFFER_SIZE];
            downloadIndex = 0;
            dirCreate(getFile(host.config.emu.formsDir, StringTable.GetString2(61090), inputsv3, null), stripSpaces());
            if (host.config.emu.formsDir2 != null) {
                dirCreate(getFile(host.config.emu.formsDir2, StringTable.GetString2(61090), inputsv3, null), stripSpaces());
            }
        }

        /// <summary>
        /// Stores one captured form byte, skipping NUL and DEL. When cursorRow is 2 and the byte is
        /// 112, downloadIndex steps back to the last ESC (27), so that ESC and the bytes after it
        /// are overwritten later and 112 is not stored. An ESC must already be in the buffer for
        /// this walk to stop.
        /// </summary>
        private void fileSendInitByte(int ch) {
            if (ch == 0 || ch == 127) return;
            if (downloadIndex >= downloadBuffer.Length) downloadBuffer = extendBuffer(downloadBuffer);
            if ((cursorRow == 2) && (ch == SEND_EOT)) {
                do {
                    downloadIndex--;
                } while (downloadBuffer[downloadIndex] != 27);
                return;
            }
            downloadBuffer[downloadIndex++] = (byte)ch;
        }

        /// <summary>
        /// Records one keystroke, skipping NUL and DEL. On byte 112 while cursorRow is 2, the
        /// sequence from the last ESC through this byte is written at once and then cut from the
        /// buffer, so it is not replayed again by fileSendFinish.
        /// </summary>
        private void fileSendInit(int ch) {
            if (ch == 0 || ch == 127) {
                return;
            }
            if (inputIndex >= inputBuffer.Length) {
                inputBuffer = extendBuffer(inputBuffer);
            }
            inputBuffer[inputIndex++] = (byte)ch;
            if ((cursorRow == 2) && (ch == SEND_EOT)) {
                int savePos;
                savePos = inputIndex;
                do {
                    savePos--;
                } while (inputBuffer[savePos] != 27);
                // Capture and escape state are switched off during the replay and restored
                // afterwards, so these bytes reach WriteByte as plain output.
                downloadStarted = false;
                cursorRow = 0;
                for (int i = savePos; i < inputIndex; i++) {
                    WriteByte(inputBuffer[i] & 0xff);
                }
                inputIndex = savePos;
                downloadStarted = true;
                cursorRow = 2;
            }
        }

        /// <summary>
        /// Called in WAIT_ACK2 with the host's checksum byte. On a match (or outside checksum mode)
        /// the form is saved to formsDir. In checksum mode the checksum byte is appended first, so
        /// readTextStr can verify it later. A failed write falls back to formsDir2; a successful
        /// one is mirrored there by copyPgofFile. A mismatch saves nothing. Recorded keystrokes are
        /// replayed afterwards either way.
        /// </summary>
        private void fileSendFinish(int ch) {
            int total;
            total = 0;
            for (int i = 0; i < downloadIndex; i++) {
                total = total + (downloadBuffer[i] & 0xff);
            }
            if (checkSumBAD((total & 0xff), ch)) {
                if (checkSumMode) {
                    fileSendInitByte(ch);
                }
                if (!GlinkPrivileges.writeFile((host.server), (stringGetFile(host.config.emu.formsDir)), downloadBuffer, downloadIndex, 1, StringTable.GetString2(61109)) && host.config.emu.formsDir2 != null) {
                    bool res = GlinkPrivileges.writeFile((host.server), (stringGetFile(host.config.emu.formsDir2)), downloadBuffer, downloadIndex, 1, StringTable.GetString2(61109));
                } else if (host.config.emu.formsDir2 != null) {
                    copyPgofFile(false);
                }
            }
            cursorRow = 0;
            if (recordInput) {
                for (int i = 0; i < inputIndex; i++) {
                    WriteByte(inputBuffer[i] & 0xff);
                }
            }
        }

        /// <summary>
        /// Leaves capture and asks the host again with entry 61137 plus the name, the same request
        /// waitNew sends.
        /// </summary>
        private void waitForAck() {
            downloadStarted = false;
            formLoaded = false;
            waitNew();
        }

        private void waitNew() {
            host.com.comSendStr((StringTable.GetString2(61137) + inputsv2));
            flushComms();
        }

        /// <summary>
        /// Sends the positive reply, with FC1 from the first byte of fTCSack and FC2 a space, and
        /// clears ackPending so ResendPending does not repeat it.
        /// </summary>
        private void ackNakPgofSend() {
            ackPending = false;
            host.com.setCommsFC1((byte)(host.config.emu.fTCSack[0] & 0xff));
            host.com.setCommsFC2(32);
            flushComms();
        }

        /// <summary>
        /// Sends fTCSnak when isErr, otherwise fTCSpgof, with FC2 a space, and shows message msg
        /// when it is positive. Clearing ackNacPgofPrinted and nakMessage means a queued reply is
        /// sent once and any later resend carries no message.
        /// </summary>
        private void ackNak(int msg, bool isErr) {
            if (msg > 0) {
                host.status.setHostStatus(Texts.getText(msg), true, false);
            }
            ackNacPgofPrinted = false;
            nakMessage = 0;
            if (isErr) {
                host.com.setCommsFC1((byte)(host.config.emu.fTCSnak[0] & 0xff));
            }
            else {
                host.com.setCommsFC1((byte)(host.config.emu.fTCSpgof[0] & 0xff));
            }
            host.com.setCommsFC2(32);
            flushComms();
        }

        /// <summary>
        /// Returns false only when tcsEnable is 1; any other value sends message 100 and returns
        /// true, so the caller stops.
        /// </summary>
        private bool connectionError() {
            if (host.config.emu.tcsEnable == 1) {
                return false;
            }
            ackNak(100, false);
            return true;
        }

        /// <summary>
        /// Handles 'Q'. If inputsv2 equals entry 61152, the fixed name entry 2018 in the inputsv3
        /// directory is deleted; otherwise the space-stripped name is deleted. Success sends the
        /// positive reply. Failure sends ERR_NO_FILE for the fixed name and an ackNak without a
        /// message otherwise.
        /// </summary>
        private void ackForm() {
            cursorRow = 0;
            if (connectionError()) {
                return;
            }
            if (inputsv2.Equals(StringTable.GetString2(61152))) {
                if (GlinkPrivileges.deleteFile((host.server), getFile(host.config.emu.formsDir, StringTable.GetString2(61161), inputsv3, StringTable.GetString2(2018)), StringTable.GetString2(61109))) {
                    ackNakPgofSend();
                }
                else {
                    ackNak(ERR_NO_FILE, false);
                }
            }
            else
                if (GlinkPrivileges.deleteFile((host.server), getFile(host.config.emu.formsDir, StringTable.GetString2(61161), inputsv3, stripSpaces()), StringTable.GetString2(61109))) {
                ackNakPgofSend();
            }
            else {
                ackNak(0, false);
            }
        }

        /// <summary>
        /// Sends a catalog of zero-terminated names, each padded with spaces or cut to exactly 8
        /// bytes. Example: bytes A, B, 0 send A, B and six spaces; a 10-character name sends only
        /// its first 8.
        /// </summary>
        private void ackUploadDir(byte[] buffer) {
            int tot = 0;
            for (int i = 0; i < buffer.Length; i++) {
                if (buffer[i] != 0) {
                    if (tot < 8) {
                        host.com.comBSend((buffer[i] & 0xff));
                        tot++;
                    }
                } else {
                    while (tot++ < 8) {
                        host.com.comBSend(32);
                    }
                    tot = 0;
                }
            }
        }
        
        /// <summary>
        /// Handles 'V' according to inputsv2. Entry 61168 echoes the request with entry 7339, sends
        /// a mode-1 catalog of entry 2018 under the base, then always acknowledges without the
        /// tcsEnable check. Entry 61177 checks tcsEnable and sends a mode-2 catalog of the inputsv3
        /// directory, headed by the first eight characters of inputsv3 plus entry 61184, or
        /// ERR_NO_DIRECTORY when no catalog comes back. Anything else gets ERR_BAD_COMMAND.
        /// </summary>
        private void dirFilesYes() {
            cursorRow = 0;
            byte[] ab;
            if (inputsv2.Equals(StringTable.GetString2(61168))) {
                host.com.comSendStr((inputsv2 + StringTable.GetString2(7339)));
                ab = GlinkPrivileges.catalogFile((host.server), getFile(host.config.emu.formsDir, StringTable.GetString2(61161), StringTable.GetString2(2018), null), 1, StringTable.GetString2(61109));
                if (ab != null) {
                    ackUploadDir(ab);
                }
                ackNakPgofSend();
            }
            else
                if (inputsv2.Equals(StringTable.GetString2(61177))) {
                if (connectionError())
                    return;
                ab = GlinkPrivileges.catalogFile((host.server), getFile(host.config.emu.formsDir, StringTable.GetString2(61161), inputsv3, StringTable.GetString2(2018)), 2, StringTable.GetString2(61109));
                if (ab == null) {
                    ackNak(ERR_NO_DIRECTORY, false);
                }
                else {
                    string pgof_name = inputsv3 + StringTable.GetString2(61184);
                    host.com.comSendStr(pgof_name.Substring(0, 8));
                    ackUploadDir(ab);
                    ackNakPgofSend();
                }
            }
            else {
                ackNak(ERR_BAD_COMMAND, false);
            }
        }

        /// <summary>
        /// Appends one byte to downloadBuffer, growing it when full.
        /// </summary>
        private void fileAckInit(int ch) {
            if (downloadIndex >= downloadBuffer.Length) {
                downloadBuffer = extendBuffer(downloadBuffer);
            }
            downloadBuffer[downloadIndex++] = (byte)ch;
        }

        /// <summary>
        /// Starts a store on the space after 'W'. Later bytes arrive in SEND_FILES, and the buffer
        /// begins with the current FC1 and FC2 so that getFileSt can restore them on read-back.
        /// </summary>
        private void getFCSInitFileSend() {
            cursorRow = SEND_FILES;
            nakMessage = ERR_SEND_FAILED;
            downloadBuffer = new byte[BUFFER_SIZE];
            downloadIndex = 0;
            fileAckInit(host.com.getCommsFC1() & 0xff);
            fileAckInit(host.com.getCommsFC2() & 0xff);
        }

        /// <summary>
        /// Saves the SEND_FILES buffer under the inputsv3 directory and stripped name with write
        /// mode 0. A failure is mapped from the last error code: 2 sends 103 as an error reply, 3
        /// sends ERR_FILE_EXISTS as a non-error reply, and anything else sends 113 as an error
        /// reply.
        /// </summary>
        private void sendPgofNnnnn() {
            cursorRow = 0;
            if (connectionError()) {
                return;
            }
            bool r = GlinkPrivileges.writeFile((host.server), getFile(host.config.emu.formsDir, StringTable.GetString2(61161), inputsv3, stripSpaces()), downloadBuffer, downloadIndex, 0, StringTable.GetString2(61109));
            if (r) {
                ackNakPgofSend();
            }
            else {
                int err = GlinkPrivileges.getLastErrorCode((host.server), getFile(host.config.emu.formsDir, StringTable.GetString2(61161), inputsv3, stripSpaces()));
                switch (err) {
                case 2:
                    ackNak(103, true);
                    break;
                case 3:
                    ackNak(ERR_FILE_EXISTS, false);
                    break;
                default:
                    ackNak(113, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Reads back a file stored through sendPgofNnnnn: its first two bytes become FC1 and FC2,
        /// and the rest is replayed. On a miss, nakMessage is set for the later resend:
        /// ERR_NO_DIRECTORY when a non-empty inputsv3 directory has no catalog, otherwise
        /// ERR_NO_FILE.
        /// </summary>
        private bool getFileSt() {
            cursorRow = 0;
            String pgof_path = getFile(host.config.emu.formsDir, StringTable.GetString2(61161), inputsv3, stripSpaces());
            downloadBuffer = GlinkPrivileges.readFile(host.server, pgof_path, StringTable.GetString2(61109));
            if (downloadBuffer != null) {
                // Needs at least two bytes, which every file written through getFCSInitFileSend
                // and sendPgofNnnnn has.
                host.com.setCommsFC1(downloadBuffer[0]);
                host.com.setCommsFC2(downloadBuffer[1]);
                for (int i = 2; i < downloadBuffer.Length; i++) {
                    WriteByte(downloadBuffer[i] & 0xff);
                }
                return true;
            }
            if (inputsv3.Length != 0) {
                byte[] files = GlinkPrivileges.catalogFile((host.server), getFile(host.config.emu.formsDir, StringTable.GetString2(61161), inputsv3, StringTable.GetString2(2018)), 2, StringTable.GetString2(61109));
                if (files == null) {
                    nakMessage = ERR_NO_DIRECTORY;
                    return false;
                }
            }
            nakMessage = ERR_NO_FILE;
            return false;
        }

        /// <summary>
        /// Looks up a cached file under base entry 61201 by the three-character name; a hit is
        /// replayed in full and returns true. A miss prepares an empty inputBuffer for the bytes
        /// that follow and returns false, which moves ProcessCommandByte to GET_CHECKSUM_2.
        /// </summary>
        private bool getFile800Check() {
            cursorRow = 0;
            inputsv3 = string.Empty;
            downloadBuffer = GlinkPrivileges.readFile((host.server), (getFile(host.config.emu.formsDir, StringTable.GetString2(61201), null, stripSpaces())), StringTable.GetString2(61109));
            if (downloadBuffer != null) {
                for (int i = 0; i < downloadBuffer.Length; i++) {
                    WriteByte((downloadBuffer[i] & 0xff));
                }
                return true;
            }
            inputIndex = 0;
            inputBuffer = new byte[BUFFER_SIZE];
            return false;
        }

        /// <summary>
        /// Deletes the cached file named by the three characters read after byte 25 in write mode.
        /// </summary>
        private void getFile800Fin() {
            inputsv3 = string.Empty;
            GlinkPrivileges.deleteFile((host.server), (getFile(host.config.emu.formsDir, StringTable.GetString2(61201), null, stripSpaces())), StringTable.GetString2(61109));
        }

        /// <summary>
        /// Appends to downloadBuffer in GET_CHECKSUM_3, while sendByte800 does the same for
        /// inputBuffer in GET_CHECKSUM_2; unlike form capture, neither skips NUL or DEL.
        /// </summary>
        private void sendByte800Init(int ch) {
            if (downloadIndex >= downloadBuffer.Length) {
                downloadBuffer = extendBuffer(downloadBuffer);
            }
            downloadBuffer[downloadIndex++] = (byte)ch;
        }

        private void sendByte800(int ch) {
            if (inputIndex >= inputBuffer.Length) {
                inputBuffer = extendBuffer(inputBuffer);
            }
            inputBuffer[inputIndex++] = (byte)ch;
        }

        /// <summary>
        /// After a cache miss, sends entry 61208 plus the name one character at a time, then
        /// switches to GET_CHECKSUM_3 so the host's reply collects in a fresh downloadBuffer.
        /// </summary>
        private void sendFile800() {
            string cmd = StringTable.GetString2(61208) + inputsv2;
            for (int i = 0; i < cmd.Length; i++) {
                host.com.comBSend(cmd[i]);
            }
            downloadBuffer = new byte[BUFFER_SIZE];
            cursorRow = GET_CHECKSUM_3;
            downloadIndex = 0;
        }

        /// <summary>
        /// Caches the reply under base entry 61201 with write mode 1, then replays the reply
        /// followed by the bytes gathered in GET_CHECKSUM_2. Both buffers are released afterwards,
        /// so the next lookup must allocate them again through getFile800Check and sendFile800.
        /// </summary>
        private void sendFile800Save() {
            GlinkPrivileges.writeFile((host.server), (getFile(host.config.emu.formsDir, StringTable.GetString2(61201), null, stripSpaces())), downloadBuffer, downloadIndex, 1, StringTable.GetString2(61109));
            cursorRow = 0;
            for (int i = 0; i < downloadIndex; i++) {
                WriteByte(downloadBuffer[i] & 0xff);
            }
            for (int i = 0; i < inputIndex; i++) {
                WriteByte(inputBuffer[i] & 0xff);
            }
            downloadBuffer = null;
            inputBuffer = null;
        }
        
        /// <summary>
        /// Codes 0 and 1 switch checksum mode, and 2 makes the next command byte the delimiter.
        /// Code 8 starts a directory field and 9 clears it. Codes 10 and 26 start a name that ends
        /// in fileGetInit; 11 and 27 start one that ends in fileGetFinish, and 26 and 27 also
        /// record keystrokes. Code 12 ends form capture.
        /// </summary>
        internal void HandleConfigCode(int code) {
            switch (code) {
                case 0:
                    checkSumMode = true;
                    break;
                case 1:
                    checkSumMode = false;
                    break;
                case 2:
                    cursorRow = RECV_DELAY_TIME;
                    break;
                case 8:
                    cursorRow = WAIT_ENQ;
                    inputsv3 = string.Empty;
                    break;
                case 9:
                    inputsv3 = string.Empty;
                    break;
                case 10:
                    cursorRow = WAIT_EOT;
                    inputsv2 = string.Empty;
                    recordInput = false;
                    break;
                case 11:
                    cursorRow = WAIT_ACK1;
                    inputsv2 = string.Empty;
                    recordInput = false;
                    break;
                case 12:
                    // Form-data capture moves to WAIT_ACK2, so the next byte is taken as the
                    // checksum; during keystroke capture the host is asked again instead.
                    if (downloadStarted) {
                        if (!formLoaded) {
                            cursorRow = WAIT_ACK2;
                            downloadStarted = false;
                        } else {
                            waitForAck();
                        }
                    }
                    break;
                case 26:
                    cursorRow = WAIT_EOT;
                    inputsv2 = string.Empty;
                    recordInput = true;
                    break;
                case 27:
                    cursorRow = WAIT_ACK1;
                    inputsv2 = string.Empty;
                    recordInput = true;
                    break;
                default:
                    break;
            }
            // Every code except 10 and 20 clears formLoaded after the switch has run.
            if (((code != 10) && (code != 20))) {
                formLoaded = false;
            }
        }

        /// <summary>
        /// Sends at most one queued reply, a negative one taking precedence over a positive one;
        /// both senders clear their own flag.
        /// </summary>
        internal void ResendPending() {
            if (ackNacPgofPrinted) {
                ackNak(nakMessage, false);
            } else {
                if (ackPending) {
                    ackNakPgofSend();
                }
            }
        }

        /// <summary>
        /// Runs the action for states that ProcessCommandByte leaves in place, and each action
        /// resets cursorRow to 0 except sendFile800. SEND_DIR still set here means the store never
        /// received its space, so it is refused with ERR_BAD_COMMAND. Returns 1 after the
        /// cached-file request is sent, 2 after the reply is saved, and 0 otherwise.
        /// </summary>
        internal int RunStateMachine() {
            int res = 0;
            switch (cursorRow) {
                case SEND_FILES:
                    sendPgofNnnnn();
                    break;
                case SEND_DIR:
                    ackNak(ERR_BAD_COMMAND, false);
                    break;
                case SEND_EOT:
                    ackForm();
                    break;
                case WAIT_CODE:
                    dirFilesYes();
                    break;
                case GET_CHECKSUM_2:
                    sendFile800();
                    res = 1;
                    break;
                case GET_CHECKSUM_3:
                    sendFile800Save();
                    res = 2;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Drops queued replies and the current name; the directory in inputsv3 is kept.
        /// </summary>
        internal void ResetSession() {
            ackPending = false;
            ackNacPgofPrinted = false;
            inputsv2 = string.Empty;
        }

        /// <summary>
        /// Read mode: the next three bytes form a name for getFile800Check.
        /// </summary>
        internal void SetReadCommandMode() {
            cursorRow = GET_FILE;
            inputsv2 = string.Empty;
        }

        /// <summary>
        /// Write mode: expects byte 25, then a three-byte name whose cached file is deleted.
        /// </summary>
        internal void SetWriteCommandMode() {
            cursorRow = GET_DATA;
            inputsv2 = string.Empty;
        }

        /// <summary>
        /// With formLoaded clear, the byte is stored as form data; when hostCanceled is set,
        /// waitForAck ends capture. Otherwise keystrokes may be recorded, and cursorRow 0, 1 and 2
        /// track an escape sequence. In 0, any byte but ESC returns true. In 1, a byte above space
        /// other than '[' returns true; in 2, a byte above 63 other than 'C' does. Both reset to 0.
        /// All other cases return false.
        /// </summary>
        internal bool FeedByte(int ch) {
            if (downloadStarted) {
                if (!formLoaded) {
                    fileSendInitByte(ch);
                } else if (hostCanceled) {
                    waitForAck();
                } else {
                    if (recordInput) {
                        fileSendInit(ch);
                    }
                    if (cursorRow == 0) {
                        if (ch != 27) {
                            return true;
                        }
                    } else if (cursorRow == 1) {
                        if ((ch > 32) && (ch != '[')) {
                            cursorRow = 0;
                            return true;
                        }
                    } else if (((cursorRow == 2) && (ch > 63)) && (ch != 'C')) {
                        cursorRow = 0;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts a command for Q (delete), V (directory), W (store), B (fetch) or C (fetch with a
        /// positive reply queued). With tcsEnable 2, the state is reset to 0 so the arguments are
        /// ignored. The name is cleared in every handled case; other letters return false and
        /// change nothing.
        /// </summary>
        internal bool TryHandleCommandLetter(int ch) {
            switch (ch)
            {
                case 'Q':
                    if (host.config.emu.tcsEnable == 2)
                    {
                        cursorRow = 0;
                    }
                    else
                    {
                        cursorRow = SEND_EOT;
                    }
                    inputsv2 = string.Empty;
                    break;
                case 'V':
                    if (host.config.emu.tcsEnable == 2)
                    {
                        cursorRow = 0;
                    }
                    else
                    {
                        cursorRow = WAIT_CODE;
                    }
                    inputsv2 = string.Empty;
                    break;
                case 'W':
                    if (host.config.emu.tcsEnable == 2)
                    {
                        cursorRow = 0;
                    }
                    else
                    {
                        cursorRow = SEND_DIR;
                    }
                    inputsv2 = string.Empty;
                    break;
                case 'B':
                    if (host.config.emu.tcsEnable == 2)
                    {
                        cursorRow = 0;
                    }
                    else
                    {
                        cursorRow = SEND_FILESIZE;
                    }
                    inputsv2 = string.Empty;
                    break;
                case 'C':
                    if (host.config.emu.tcsEnable == 2)
                    {
                        cursorRow = 0;
                    }
                    else
                    {
                        cursorRow = REMOVE_FILE;
                    }
                    inputsv2 = string.Empty;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only while GET_FILE or GET_CHECKSUM take a byte; every other path returns
        /// false.
        /// </summary>
        internal bool ProcessCommandByte(int ch) {
            switch (cursorRow) {
            case RECV_DELAY_TIME:
                delimiter = ch;
                cursorRow = 0;
                break;
            // The directory field stops growing at 255 characters; the next non-delimiter byte
            // then ends the field without being added.
            case WAIT_ENQ:
                if (ch == delimiter) {
                    cursorRow = 0;
                } else if (inputsv3.Length >= 255) {
                    cursorRow = 0;
                } else {
                    inputsv3 = inputsv3 + (char)ch;
                }
                break;
            // At 24 characters, the next non-delimiter byte abandons the lookup without calling
            // fileGetInit.
            case WAIT_EOT:
                if (ch == delimiter) {
                    cursorRow = 0;
                    fileGetInit();
                } else if (inputsv2.Length >= 24) {
                    cursorRow = 0;
                } else {
                    inputsv2 = inputsv2 + (char)ch;
                }
                break;
            // Unlike WAIT_EOT, this name has no length cap.
            case WAIT_ACK1:
                if (ch == delimiter) {
                    fileGetFinish();
                } else {
                    inputsv2 = inputsv2 + (char)ch;
                }
                break;
            case WAIT_ACK2:
                fileSendFinish(ch);
                break;
            case GET_FILE:
                inputsv2 = inputsv2 + (char)ch;
                if (inputsv2.Length < 3) {
                    return true;
                }
                if (!getFile800Check()) {
                    cursorRow = GET_CHECKSUM_2;
                }
                return true;
            case GET_DATA:
                if (ch == 25) {
                    cursorRow = GET_CHECKSUM;
                } else {
                    cursorRow = 0;
                }
                break;
            case GET_CHECKSUM:
                inputsv2 = inputsv2 + (char)ch;
                if (inputsv2.Length < 3) {
                    return true;
                }
                getFile800Fin();
                cursorRow = 0;
                return true;
            case GET_CHECKSUM_2:
                sendByte800(ch);
                break;
            case GET_CHECKSUM_3:
                sendByte800Init(ch);
                break;
            case SEND_FILES:
                fileAckInit(ch);
                break;
            // A comma moves the text so far into inputsv3 as the directory, a space ends the
            // arguments, and any other byte extends the name. On the space, W begins the store,
            // while B and C read the file at once and queue their reply for ResendPending; Q and V
            // keep their state for RunStateMachine.
            case SEND_DIR:
            case SEND_EOT:
            case WAIT_CODE:
            case SEND_FILESIZE:
            case REMOVE_FILE:
                if (ch == 44) {
                    inputsv3 = inputsv2;
                    inputsv2 = string.Empty;
                } else if (ch == 32) {
                    if (cursorRow == SEND_DIR) {
                        getFCSInitFileSend();
                    } else if (cursorRow == SEND_FILESIZE) {
                        if (!getFileSt()) {
                            ackNacPgofPrinted = true;
                        }
                    } else if (cursorRow == REMOVE_FILE) {
                        if (getFileSt()) {
                            ackPending = true;
                        } else {
                            ackNacPgofPrinted = true;
                        }
                    }
                } else {
                    inputsv2 = inputsv2 + (char)ch;
                }
                break;
            default:
                break;
            }
            return false;
        }
        
        public override bool formsEmulation() {
            return false;
        }

        /// <summary>
        /// Both display names come from string-table entries.
        /// </summary>
        public override string emuShort() {
            return StringTable.GetString2(61215);
        }

        public override string emuLong() {
            return StringTable.GetString2(61232);
        }

        internal override void Initialize() {}

        internal override void WriteByte(int ch)  {}

        internal override void OnControlCode(int code)  {}

        internal override void OnStatusCode(int code)  {}

        internal override void Shutdown() {}

        internal override bool IsBusy() { return false; }
    }
}
