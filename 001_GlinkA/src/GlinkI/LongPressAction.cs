/*
 * Turns a long press on a line of terminal text into a small Android dialog of actions. The
 * constructor hands the pressed column and the line to ParseSelection, which cuts out the word
 * under the column and sorts it. A word containing an http or https scheme becomes a link. A word
 * holding '@' and a '.' becomes a mail address. Anything else goes to processMessage, which weighs
 * the emulator field at the press point against the shared ClipboardText. processWord then lists
 * [label, value] rows, and MsgTitle_ItemClick acts on the chosen row using aSelectionType and the
 * word kept in sWork.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using no.gallavo.glink;
using no.gallavo.glink.ext;

namespace GlinkI
{
    public class LongPressAction
    {
        /// <summary>
        /// Hosts every dialog and intent, and owns graphics.ClipboardText and glinkControl, which
        /// all actions go through.
        /// </summary>
        private GlinkIViewController aGlinkIViewController;
        /// <summary>
        /// Set in processWord before Show, so MsgTitle_ItemClick can dismiss the list dialog after
        /// a row is chosen.
        /// </summary>
        private AlertDialog aAlertDialog = null;
        /// <summary>
        /// processWord picks labels by index: 0 for storing the word in ClipboardText, 1 for
        /// running command 9, 2 for opening a link, 3 for mailing, 4 for clearing ClipboardText.
        /// </summary>
        private String[] optnText = new String[] { Texts.getText(10008), Texts.getText(10009), Texts.getText(5133), Texts.getText(5134), Texts.getText(5135) };
        /// <summary>
        /// Each kind fixes both the rows processWord lists and how a row index is handled in the
        /// click handlers.
        /// </summary>
        private enum LongPressKind
        {
            PasteWord,
            SendText,
            PasteOrSendText,
            OpenUrl,
            SendEmail,
            ClearText
        }
        private LongPressKind aSelectionType = LongPressKind.OpenUrl;
        /// <summary>
        /// The word the dialog acts on; processWord writes it just before showing the dialog, and
        /// processUrl, processEmail and the click handlers read it.
        /// </summary>
        private string sWork = string.Empty;

        public LongPressAction(GlinkIViewController rootController, int x, int y, String selection)
        {
            aGlinkIViewController = rootController;
            // Any dialog is already shown before the constructor returns.
            ParseSelection(x, y, selection);
        }

        //----------------------------------------------------------------------
        /// Display error messages
        private void dispAlertDialog(string title, string message)
        {
            AlertDialog.Builder msg = new AlertDialog.Builder(aGlinkIViewController);
            msg.SetTitle(title);
            msg.SetMessage(message);
            // A null handler means the button only closes the dialog.
            msg.SetPositiveButton(Texts.getText(5030), (EventHandler<DialogClickEventArgs>)null);
            AlertDialog dlg = msg.Show();
        }
        //----------------------------------------------------------------------
        private void processEmail()
        {
            Intent emailIntent;
            emailIntent = new Intent(Intent.ActionSend);
            // ExtraEmail takes an array of recipients, so the single address becomes its only
            // element; no subject or body is set.
            emailIntent.PutExtra(Intent.ExtraEmail, new String[] { sWork});
            // The rfc822 type limits the chooser to apps that handle mail.
            emailIntent.SetType("message/rfc822");
            try
            {
                aGlinkIViewController.StartActivity(Intent.CreateChooser(emailIntent, Texts.getText(5215)));
            }
            catch (Exception e)
            {
                // A failure to start, for example when no app accepts the intent, shows the
                // exception message in a dialog instead of propagating.
                dispAlertDialog(Texts.getText(5216), e.Message);
            }
        }
        //----------------------------------------------------------------------
        private void processUrl()
        {
            // correct URL
            int i = sWork.ToLower().IndexOf("http://");
            if (i < 0 && sWork.ToLower().IndexOf("https://") < 0)
            {
                sWork = "http://" + sWork;
            }
            Intent webIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(sWork));
            try
            {
                aGlinkIViewController.StartActivity(webIntent); //Starts the activity of a web browser
            }
            catch (Exception e)
            {
                dispAlertDialog(Texts.getText(5216), e.Message);
            }
        }
        //----------------------------------------------------------------------
        private void ButtonClickOk(object sender, DialogClickEventArgs e)
        {
            // Maps the button index e.Which to the same actions that MsgTitle_ItemClick maps list
            // positions to; index 0 stands for the first row.
            switch (aSelectionType)
            {
                case LongPressKind.PasteWord:
                    aGlinkIViewController.graphics.ClipboardText = sWork;
                    break;

                case LongPressKind.SendText:
                    aGlinkIViewController.glinkControl.executeCommand(9);
                    break;

                case LongPressKind.PasteOrSendText:
                    if (e.Which == 0)
                    {
                        aGlinkIViewController.graphics.ClipboardText = sWork;
                    }
                    else
                    {
                        aGlinkIViewController.glinkControl.executeCommand(9);
                    }
                    break;

                case LongPressKind.OpenUrl:
                    if (e.Which == 0)
                    {
                        processUrl();
                    }
                    else
                    {
                        aGlinkIViewController.graphics.ClipboardText = sWork;
                    }
                    break;

                case LongPressKind.SendEmail:
                    if (e.Which == 0)
                    {
                        processEmail();
                    }
                    else
                    {
                        aGlinkIViewController.graphics.ClipboardText = sWork;
                    }
                    break;

                case LongPressKind.ClearText:
                    aGlinkIViewController.graphics.ClipboardText = string.Empty;
                    break;

                default:
                    break;
            }
        }
        //----------------------------------------------------------------------
        private void processMessage(String msgWord, int x, int y)
        {
            // PasteWord is the default; it changes only if the cursor move succeeds and
            // ClipboardText holds text.
            aSelectionType = LongPressKind.PasteWord;
            msgWord = msgWord.TrimEnd();                // clear trailing blanks
            // Only when cursorSmartMove at the press point returns true are the emulator field and
            // ClipboardText consulted.
            if (aGlinkIViewController.glinkControl.glmain.emu.cursorSmartMove(x, y, false, false, true))
            {
                // In VIP mode 2 the whole variable field at the press point replaces the word
                // taken from the line.
                if (aGlinkIViewController.glinkControl.glmain.emu.getVipMode() == 2)
                {
                    var p = new Point(x, y);
                    msgWord = aGlinkIViewController.glinkControl.glmain.emu.getVariableFieldString(p);
                }
                // Non-empty ClipboardText adds a command 9 row. With an empty word that row is the
                // only one (SendText), otherwise the word row comes first (PasteOrSendText).
                if (aGlinkIViewController.graphics.ClipboardText != null)
                {
                    if (aGlinkIViewController.graphics.ClipboardText.Length > 0)
                    {
                        aSelectionType = LongPressKind.PasteOrSendText;
                        if (msgWord.Length <= 0)
                        {
                            aSelectionType = LongPressKind.SendText;
                        }
                    }
                }
            }
            // no selected word or defined value?
            if ((msgWord.Length <= 0) && (aSelectionType == LongPressKind.PasteWord))
            {
                // last chance text input queue?
                if (aGlinkIViewController.graphics.ClipboardText != null)
                {
                    if (aGlinkIViewController.graphics.ClipboardText.Length > 0)
                    {
                        msgWord = aGlinkIViewController.graphics.ClipboardText;
                        aSelectionType = LongPressKind.ClearText;
                        processWord(msgWord.TrimEnd());
                        return;
                    }
                }
                return;
            }
            processWord(msgWord.TrimEnd());            // clear trailing blanks
        }
        //----------------------------------------------------------------------
        internal void ParseSelection(int x, int y, String msg)
        {
            // Starts from OpenUrl, so a word with a scheme keeps that kind without being set
            // again.
            aSelectionType = LongPressKind.OpenUrl;
            var blankPos = 0;
            // A column past the end of the line is treated as column 0.
            if (x >= msg.Length)
            {
                x = 0;
            }
            for (int i = 0; i <= x; i++) //implicit check for space in url. Set to 0 if no space found!
            {
                if (msg[i] == ' ')
                {
                    blankPos = i + 1;
                }
            }
            // blankPos > x means the pressed character is itself a blank (blankPos == x+1). The
            // text after it, or the whole line when x is 0, then goes unsorted to processMessage.
            if ((blankPos > x) || (x == 0))
            {
                if (x != 0)
                {
                    msg = msg.Substring(blankPos);   // selected word is not first position (display position)
                }
                processMessage(msg, x, y);
                return;
            }
            if (blankPos > 0)
            {
                msg = msg.Substring(blankPos);   // selected word is not first position (display position)
            }
            blankPos = msg.IndexOf(" ");
            if (blankPos > 0) // if there is another blank
            {
                msg = msg.Substring(0, blankPos); // cut off the last part of string
            }
            // Drops a sentence-ending dot so it doesn't become part of a link or address.
            if (msg[msg.Length - 1] == '.')
            {
                msg = msg.Substring(0, msg.Length - 1);     // kill trailing dot
            }

            blankPos = msg.ToLower().IndexOf("http://");
            if (blankPos < 0)
            {
                blankPos = msg.ToLower().IndexOf("https://");
            }
            if (blankPos < 0)
            {
                int i1 = msg.IndexOf("@");
                if (i1 >= 0)
                {
                    // A '.' anywhere in the word counts, before or after the '@'.
                    int i2 = msg.IndexOf(".");
                    if (i2 >= 0)
                    {
                        aSelectionType = LongPressKind.SendEmail;
                        int i3 = msg.IndexOf("@");
                        blankPos = msg.IndexOf(":", 0, i3);
                        if (blankPos >= 0)
                        {                            // is there :something in message?
                            blankPos++;
                        }
                    }
                    else
                    {                         // not an email address, error or geo position
                        // For example "a@b", which has no dot, is treated as plain text.
                        processMessage(msg, x, y);
                        return;
                    }
                }
                else
                {
                    processMessage(msg, x, y);
                    return;
                }
            }

            // Zero means the scheme starts the word or there is no prefix to strip.
            if (blankPos > 0)
            {                           // offset to first value
                msg = msg.Substring(blankPos);
            }

            processWord(msg);
        }
        //----------------------------------------------------------------------
        private void processWord(string wordString)
        {
            // Each row is [label, value] for LongPressAdapter, and row order must match the
            // position checks in MsgTitle_ItemClick.
            String[][] optList;
            if (aSelectionType == LongPressKind.PasteWord)
            {
                optList = new String[][] {
                    new String[] { optnText[0], wordString }
                };
            }
            else if (aSelectionType == LongPressKind.SendText)
            {
                // This row shows the current ClipboardText, not the pressed word.
                optList = new String[][] { 
                    new String[] { optnText[1], aGlinkIViewController.graphics.ClipboardText }
                };
            }
            else if (aSelectionType == LongPressKind.PasteOrSendText)
            {
                optList = new String[][] { 
                    new String[] { optnText[0], wordString }, 
                    new String[] { optnText[1], aGlinkIViewController.graphics.ClipboardText }
                };
            }
            else if (aSelectionType == LongPressKind.OpenUrl)
            {
                optList = new String[][] { 
                    new String[] { optnText[2], wordString }, 
                    new String[] { optnText[0], wordString } 
                };
            }
            else if (aSelectionType == LongPressKind.SendEmail)
            {
                optList = new String[][] { 
                    new String[] { optnText[3], wordString }, 
                    new String[] { optnText[0], wordString } 
                };
            }
            else if (aSelectionType == LongPressKind.ClearText)
            {
                // The value shown is the ClipboardText that the row will empty.
                optList = new String[][] { 
                    new String[] { optnText[4], aGlinkIViewController.graphics.ClipboardText }
                };
            }
            else
            {
                return;
            }
            var lpListAdapter = new LongPressAdapter(aGlinkIViewController, optList);
            var msgTitle = new ListView(aGlinkIViewController);
            // List taps go to MsgTitle_ItemClick, which reads aSelectionType and sWork as they
            // stand when the row is tapped.
            msgTitle.ItemClick += MsgTitle_ItemClick;
            msgTitle.Adapter = lpListAdapter;

            var builder = new AlertDialog.Builder(aGlinkIViewController, 3);
            builder.SetView(msgTitle);
            if (aSelectionType == LongPressKind.OpenUrl)
            {
                builder.SetTitle(Texts.getText(5217));
            }
            else if (aSelectionType == LongPressKind.SendEmail)
            {
                builder.SetTitle(Texts.getText(5218));
            }
            else
            {
                builder.SetTitle(Texts.getText(5219));
            }
            // Must be set before the dialog can raise clicks, since every handler reads sWork.
            sWork = wordString;
            // The neutral button closes the dialog without taking any action.
            builder.SetNeutralButton(Texts.getText(5062), (EventHandler<DialogClickEventArgs>)null);

            aAlertDialog = builder.Create();
            aAlertDialog.Show();
        }
        //----------------------------------------------------------------------
        private void MsgTitle_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Position 0 is the first row listed by processWord. In two-row kinds, row 1 copies
            // the word, except in PasteOrSendText, where it runs command 9.
            switch (aSelectionType)
            {
                case LongPressKind.PasteWord:
                    aGlinkIViewController.graphics.ClipboardText = sWork;
                    break;

                case LongPressKind.SendText:
                    aGlinkIViewController.glinkControl.executeCommand(9);
                    break;

                case LongPressKind.PasteOrSendText:
                    if (e.Position == 0)
                    {
                        aGlinkIViewController.graphics.ClipboardText = sWork;
                    }
                    else
                    {
                        aGlinkIViewController.glinkControl.executeCommand(9);
                    }
                    break;

                case LongPressKind.OpenUrl:
                    if (e.Position == 0)
                    {
                        processUrl();
                    }
                    else
                    {
                        aGlinkIViewController.graphics.ClipboardText = sWork;
                    }
                    break;

                case LongPressKind.SendEmail:
                    if (e.Position == 0)
                    {
                        processEmail();
                    }
                    else
                    {
                        aGlinkIViewController.graphics.ClipboardText = sWork;
                    }
                    break;

                case LongPressKind.ClearText:
                    aGlinkIViewController.graphics.ClipboardText = string.Empty;
                    break;

                default:
                    break;
            }
            // Dismisses after every choice, including the default branch.
            aAlertDialog.Dismiss();
        }
        //----------------------------------------------------------------------

    }
}
