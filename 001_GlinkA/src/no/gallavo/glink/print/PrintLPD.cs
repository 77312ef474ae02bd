/*
 * Sends buffered print output to a network print server using the LPD protocol (TCP port 515) and
 * reports progress and failures through the shared status object. realPrintStart opens the
 * connection, picks a job number, builds the control-file text and sends the receive-job command
 * for the configured queue. realPrint then stores each printed character in a growing buffer.
 * realPrintStop sends the control file and the data file, waiting for a zero acknowledgement byte
 * after each step, and then closes the socket. jobBuffer, responseLen and isConnected are shared
 * by all the helper methods.
 */
using no.gallavo.glink.ui;
using no.gallavo.glink.utils;
using System;
using System.IO;
using System.Net.Sockets;

namespace no.gallavo.glink.print
{
    public class PrintLPD : Print
    {
        /// <summary>
        /// A zero first byte in a server reply means the step was accepted. Any other value makes
        /// check throw.
        /// </summary>
        private const int CHAR_ACK = 0x00;
        private TcpClient client;
        private Stream input;
        private Stream output;
        private int responseCount;
        /// <summary>
        /// The number of reply bytes read into jobBuffer. It is reset to zero once a reply has been
        /// accepted.
        /// </summary>
        private int responseLen;
        private bool isConnected;
        /// <summary>
        /// Holds server replies. jobCreate allocates it with 1024 bytes, and readResponse never
        /// reads more than its length.
        /// </summary>
        private byte[] jobBuffer;
        private String jobTitle = string.Empty;
        private String jobStart;
        private String jobContents;
        /// <summary>
        /// Holds the characters of the job, stored as shorts. Its first bufferLength entries are
        /// what realPrintStop sends as the data file.
        /// </summary>
        private short[] jobContentsRaw;

        public PrintLPD()
        {
        }
        private void setPrintStatus(int n, bool imp)
        {
            glinkMain.status.setComError(n, imp);
        }

        private void jobCreate()
        {
            jobBuffer = new byte[1024];
            setPrintStatus(Status.COMERROR_CONNECTINPROGRESS, false);
        }

        private void openConnection()
        {
            // The port is fixed. Anything after a ':' or space in the server name is dropped and
            // not used as a port.
            int port = 515;
            if (glinkMain.config.print.lpdServerName == null)
            {
                setPrintStatus(Status.COMERROR_NAMEMISSING, true);
                return;
            }
            // Examples: "srv:515" or "srv queue" give host "srv", while ":515" fails with
            // BADNETNAME because the separator is at position 0.
            int i = glinkMain.config.print.lpdServerName.IndexOf(':');
            if (i == -1)
                i = glinkMain.config.print.lpdServerName.IndexOf(' ');
            String host;
            if (i == -1)
                host = glinkMain.config.print.lpdServerName;
            else if (i == 0)
            {
                setPrintStatus(Status.COMERROR_BADNETNAME, true);
                return;
            }
            else
                host = glinkMain.config.print.lpdServerName.Substring(0, (i) - (0));
            if (host.Length == 0)
            {
                setPrintStatus(Status.COMERROR_NAMEMISSING, true);
                return;
            }
            try
            {
                // Input and output use the same network stream. A failed lookup or connect raises
                // SocketException, which is reported as HOSTUNKNOWN, and isConnected stays false.
                client = new TcpClient(host, port);
                input = client.GetStream();
                output = client.GetStream();
            }
            catch (SocketException e)
            {
                setPrintStatus(Status.COMERROR_HOSTUNKNOWN, true);
                return;
            }
            isConnected = true;
        }

        private void closeConnection()
        {
            // Does nothing when not connected. IOException while closing is ignored, so
            // isConnected is always cleared.
            if (isConnected)
            {
                try
                {
                    input.Close();
                    output.Close();
                    client.Close();
                }
                catch (IOException e1)
                {
                }
                isConnected = false;
            }
        }

        private int readFlush()
        {
            try
            {
                return client.Available;
            }
            catch (IOException e)
            {
                return 0;
            }
        }

        private void readResponse(int s)
        {
            int len;
            responseCount = responseLen = 0;
            // A size outside 1..buffer length becomes the full buffer, e.g. 0 or 5000 becomes
            // 1024.
            if (s < 1 || s > jobBuffer.Length)
                s = jobBuffer.Length;
            try
            {
                len = input.Read(jobBuffer, 0, s);
            }
            catch (Exception e)
            {
                // responseLen stays 0 here, so a caller in check then throws "Received no
                // response".
                closeConnection();
                setPrintStatus(Status.COMERROR_CONNRESET, true);
                return;
            }
            if (len == -1)
            {
                closeConnection();
                setPrintStatus(Status.COMERROR_NETDISCONNECT, true);
                return;
            }
            responseLen = len;
        }

        private void writeString(String s)
        {
            if (!isConnected)
                return;
            try
            {
                // Text passes through the emulator's conversion before sending. When not
                // connected, nothing is written and no error is raised.
                byte[] b = glinkMain.emu.unicodeToGlink(s);
                output.Write(b, 0, b.Length);
            }
            catch (IOException e)
            {
                closeConnection();
                setPrintStatus(Status.COMERROR_CONNRESET, true);
                return;
            }
        }

        private void check(String outstr, bool readAnswer)
        {
            writeString(outstr);
            if (readAnswer)
            {
                // Reads whatever is waiting, at least 1 byte and at most 1024. With 0 bytes
                // available it blocks for 1 byte; with 3000 available it reads 1024.
                int size = 1;

                if (!isConnected)
                    throw new IOException("Connection closed on transfer");
                if (client.Available > size)
                    size = client.Available;
                if (size > 1024)
                    size = 1024;

                readResponse(size);

                if (responseLen <= responseCount)
                    throw new IOException("Received no response on transfer");
                // On a non-zero first byte, the whole reply minus newlines becomes the exception
                // message, which aborts the caller's sequence.
                if (jobBuffer[0] != CHAR_ACK)
                {
                    String msg = "";
                    for (int i = 0; i < responseLen; i++)
                        if (jobBuffer[i] != '\n')
                            msg += (char)jobBuffer[i];
                    throw new IOException(msg);
                }
                responseLen = responseCount = 0;
            }
        }

        private void protocoll(int pc, String parm, bool readAnswer)
        {
            // Builds one protocol line: the code as a single character, the operand, then LF. For
            // example, pc 2 with queue "lp" sends \x02lp\n.
            check(((char)pc) + parm + '\n', readAnswer);
        }

        public override bool realPrint(int c, int a)
        {
            // The buffer is allocated on first use with 1024 entries. When it is full it grows by
            // 4096 entries, e.g. from 1024 to 5120, and the old contents are copied over.
            if (jobContentsRaw == null)
            {
                jobContentsRaw = new short[1024];
                if (jobContentsRaw == null)
                    return false;
                for (int i = 0; i < 1024; i++)
                    jobContentsRaw[i] = 0;
            }
            if (bufferLength >= jobContentsRaw.Length)
            {
                short[] na = new short[jobContentsRaw.Length + 4096];
                if (na == null)
                    return false;
                Array.Copy(jobContentsRaw, 0, na, 0, jobContentsRaw.Length);
                jobContentsRaw = na;
            }
            jobContentsRaw[bufferLength++] = (short)c;
            return true;
        }

        public override bool realPrintStart()
        {
            jobCreate();
            openConnection();
            if (!isConnected)
                return false;
            // A job number of -1 becomes 0, and the number is left-padded to three digits: 7
            // becomes "007", while 1234 stays as it is. jobStart and jobTitle then become
            // "C0000007" and "dfA007", each followed by fromHost.
            int n = glinkMain.server.jobnoLPD();
            if (n == -1)
                n = 0;
            String jobNo = "" + n;
            while (jobNo.Length < 3)
                jobNo = "0" + jobNo;
            jobStart = "C0000" + jobNo + glinkMain.fromHost;
            jobTitle = "dfA" + jobNo + glinkMain.fromHost;
            // The control-file text has an "H" line, a "PA" line, a V line carrying the mode and
            // the title, and an N line with the title.
            jobContents = "H" + '\n' +
                           "PA"  // User
                            + '\n';

            if (glinkMain.config.print.transparent)
                jobContents += "Vsymbols";
            else
                jobContents += "Vtext";
            jobContents += jobTitle + "\n" + "N" + jobTitle + "\n";
            try
            {
                // Sends the receive-job command for the queue and needs an acknowledgement. Any
                // failure closes the socket, and false tells the caller the job could not start.
                protocoll(2, glinkMain.config.print.lpdQueueName, true);
            }
            catch (Exception ioe)
            {
                closeConnection();
                return false;
            }
            return true;
        }

        public override void realPrintStop()
        {
            // With nothing buffered, the method returns without sending anything and without
            // closing.
            if (bufferLength <= 0)
                return;
            if (!isConnected)
            {
                // If the connection is gone, it reconnects through realPrintStart. That rebuilds
                // jobBuffer, the job number and the control text before the job is sent.
                if (!realPrintStart())
                    return;
            }
            if (isConnected)
            {
                try
                {
                    // The order matters. First the control-file header (length and name), then its
                    // text ending in NUL, which is acknowledged. Then the data-file header with
                    // bufferLength, then the data, then a NUL, which is acknowledged.
                    protocoll(2, Convert.ToString(jobContents.Length) + " " + jobStart, false);
                    check(jobContents + '\0', true);
                    protocoll(3, Convert.ToString(bufferLength) + " " + jobTitle, true);
                    writeString(GByteStringConv.shortArrayToString(jobContentsRaw, 0, bufferLength));
                    check('\0' + "", true);
                }
                catch (IOException e1)
                {
                }
                // The socket is closed after every job, whether it succeeded or failed. An
                // IOException is swallowed above, so reaching this point does not mean the job was
                // delivered.
                if (isConnected)
                    closeConnection();
            }
        }

        private void cancelReceive(int ms)
        {
            // Sends 13 through print for codes 1–4. Codes 2, 3 and 4 also add LF, 0x0C or 0x0B
            // directly to the job buffer. Code 0 and any other value add nothing.
            switch (ms)
            {
                case 0: break;
                case 1:
                    {
                        bool e = print(13, 0);
                    }
                    break;
                case 2:
                    {
                        bool e = print(13, 0);
                        realPrint('\n', 0);
                    }
                    break;
                case 3:
                    {
                        bool e = print(13, 0);
                        realPrint(0xc, 0);
                    }
                    break;
                case 4:
                    {
                        bool e = print(13, 0);
                        realPrint(0xb, 0);
                    }
                    break;
            }
        }
    }
}
