/*
 * Shows the option groups of one named profile as a list and opens a separate editor activity for
 * the group a row stands for. OnCreate reads the profile name from the intent, sets up the list
 * and adapter, then calls GetOptionList to find or load the Configuration and SetOptionList to
 * fill the rows. The Configuration is cached in the shared application object, so later visits and
 * child activities work on the same instance. Clicking a row records its position, puts the
 * matching configuration section into the shared firstObject and starts a child activity. The
 * dialog handlers write edited text or a selection back into the row at clickedPosition and
 * refresh the adapter.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using no.gallavo.glink;
using no.gallavo.glink.config;
using no.gallavo.glink.ui;
using no.gallavo.glinkui;
using System;
using System.Collections.Generic;
using GlinkI;
using Glink.Internal;

//
// displays the option groups of a profile
//

namespace GlinkI
{
    [Activity(Label = "Settings")]
    public class Settings : Activity
    {
        /// <summary>
        /// Application-wide state, cast from ApplicationContext in OnCreate; it caches the
        /// Configuration and passes the selected section to child activities.
        /// </summary>
        SharedObjects so;
        ListView lv;
        GlinkControl gc;
        const int GETSTRING_REQUEST = 1;
        const int GETSELECTED_REQUEST = 2;
        /// <summary>
        /// Kept so OnTextEditFinish can close the text dialog after Enter.
        /// </summary>
        AlertDialog editDialog;
        string profile;
        GlinkMain EmulatorHost;
        Configuration conf;
        bool liteNote;
        List<OptionCell> optionList = new List<OptionCell>();
        /// <summary>
        /// -1 means no row is being edited; the dialog handlers check it and reset it after writing
        /// a value back.
        /// </summary>
        int clickedPosition = -1;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The window pans instead of resizing when the soft keyboard opens, so the layout
            // stays as built.
            Window.SetSoftInputMode(SoftInput.AdjustPan);
            profile = Intent.GetStringExtra(StringTable.GetString2(1211));
            // ApplicationContext must be a SharedObjects instance, or this cast throws
            // InvalidCastException.
            so = (SharedObjects)ApplicationContext;
            gc = so.currentControl;
            SetContentView(Resource.Layout.SettingsView);
            lv = FindViewById<ListView>(Resource.Id.lv_settings);
            // With ItemsCanFocus false, a tap on a row raises ItemClick instead of giving focus to
            // a view inside the row.
            lv.ItemsCanFocus = false;
            lv.DescendantFocusability = DescendantFocusability.AfterDescendants;
            lv.Focusable = false;
            lv.ChoiceMode = ChoiceMode.Single;
            // Rows are added after the adapter is attached, but still inside OnCreate and before
            // the first layout, so no refresh is needed here.
            lv.Adapter = new OptionTableAdapter(this, optionList);
            lv.ItemClick += OnListItemClick;
            // Order matters: SetOptionList reads conf and liteNote, which GetOptionList sets.
            GetOptionList();
            SetOptionList();
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.Title = Texts.getText(5004);
            return;
        }

        void GetOptionList()
        {
            EmulatorHost = gc.glmain;
            // A Configuration is found only when none is cached; otherwise the cached instance is
            // used as it is.
            if (so.configuration == null)
            {
                // Cached colors are cleared whenever a new Configuration is resolved.
                so.colors = null;
                if (EmulatorHost.config != null && EmulatorHost.config.name != null)
                {
                    // The emulator's live config is reused when its name equals the requested
                    // profile, so edits apply to the running session's object.
                    if (EmulatorHost.config.name.Equals(profile))
                    {
                        so.configuration = EmulatorHost.config;
                    }
                }
                if (so.configuration == null)
                {
                    // Otherwise the profile is looked up and loaded, and then loadProfiles and
                    // screen.setup run in that order on the new Configuration.
                    so.configuration = (Configuration)Profile.findProfile(EmulatorHost, profile, 6, EmulatorHost.usePersonalDir);
                    so.configuration.loadProfiles(EmulatorHost);
                    so.configuration.screen.setup(EmulatorHost);
                }
            }
            conf = so.configuration;
            // liteNote is true when the emulation type equals either of two strings; it changes
            // two row labels and hides one row in SetOptionList.
            liteNote = conf.EmulationProfile.type.Equals(StringTable.GetString2(1296)) || conf.EmulationProfile.type.Equals(StringTable.GetString2(1287));
            return;
        }

        void SetOptionList()
        {
            // Rows are appended in display order, with a header cell before each group.
            optionList.Add(new OptionCell(Texts.getText(4608), true));
            optionList.Add(new OptionCell(0, conf.HostProfile.type + StringTable.GetString2(7730), conf.HostProfile.type + StringTable.GetString2(7339) + Texts.getText(5031)));
            optionList.Add(new OptionCell(Texts.getText(4609), true));
            optionList.Add(new OptionCell(1, StringTable.GetString2(7730) + conf.EmulationProfile.type, conf.EmulationProfile.type + StringTable.GetString2(7339) + Texts.getText(5031)));
            optionList.Add(new OptionCell(1, StringTable.GetString2(7741) + (liteNote ? StringTable.GetString2(7760) : string.Empty), Texts.getText(5033)));
            optionList.Add(new OptionCell(1, StringTable.GetString2(7767) + (liteNote ? StringTable.GetString2(7782) : StringTable.GetString2(7789)) + StringTable.GetString2(7730), Texts.getText(5034)));
            optionList.Add(new OptionCell(Texts.getText(4611), true));
            optionList.Add(new OptionCell(5, StringTable.GetString2(7534), Texts.getText(5036)));
            optionList.Add(new OptionCell(3, StringTable.GetString2(7796), Texts.getText(5037)));
            optionList.Add(new OptionCell(3, StringTable.GetString2(7833), Texts.getText(5038)));
            // This row exists only when liteNote is false. Its name is one of two strings, chosen
            // by emulation type, and OnListItemClick uses that name to choose between ScreenVipAtr
            // and ScreenSgr.
            if (!liteNote)
            {
                string s = conf.EmulationProfile.type.Equals(StringTable.GetString2(7321)) ? StringTable.GetString2(7858) : StringTable.GetString2(7883);
                optionList.Add(new OptionCell(3, s, conf.EmulationProfile.type + StringTable.GetString2(7339) + Texts.getText(5039)));
            }
            optionList.Add(new OptionCell(Texts.getText(5040), true));
            // The first print row's name depends on whether the emulation type equals one specific
            // string.
            string format = conf.EmulationProfile.type.Equals(StringTable.GetString2(7294)) ? StringTable.GetString2(7902) : StringTable.GetString2(7919);
            optionList.Add(new OptionCell(4, format, Texts.getText(5041)));
            optionList.Add(new OptionCell(4, StringTable.GetString2(7940), Texts.getText(5042)));
            optionList.Add(new OptionCell(2, StringTable.GetString2(6041), StringTable.GetString2(6041)));
            return;
        }
        //
        // text edit field is dismissed via Back or clicking outside of the field
        //
        void OnTextDialogOk(object dialog, DialogClickEventArgs clickEvent)
        {
            // Without a pending row there is nothing to write back.
            if (clickedPosition < 0)
            {
                return;
            }
            OptionCell cell = optionList[clickedPosition];
            // Text cells take the value of the focused EditText, and other cells take the checked
            // position of the focused ListView; each cast requires that view type to hold focus.
            if (cell.cellType == OptionCell.CellType.Text)
            {
                EditText et = (EditText)((AlertDialog)dialog).CurrentFocus;
                cell.paramText = et.Text;
            }
            else
            {
                ListView lvm = (ListView)((AlertDialog)dialog).CurrentFocus;
                cell.paramSelected = lvm.CheckedItemPosition;
            }
            // Clears the pending row and redraws the list so the new value shows.
            clickedPosition = -1;
            ((BaseAdapter)lv.Adapter).NotifyDataSetChanged();
            return;
        }
        //
        // done editing text field via Enter key
        //
        void OnTextEditFinish(object sender, TextView.EditorActionEventArgs e)
        {
            // Unspecified is accepted as well, so an Enter key that reports no specific IME action
            // still ends the edit.
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done ||
                e.ActionId == Android.Views.InputMethods.ImeAction.Unspecified)
            {
                if (clickedPosition >= 0)
                {
                    optionList[clickedPosition].paramText = ((EditText)sender).Text;
                    clickedPosition = -1;
                    ((BaseAdapter)lv.Adapter).NotifyDataSetChanged();
                    // Closes the dialog kept by MakeEditDialog, because an editor action does not
                    // dismiss it.
                    editDialog.Dismiss();
                }
            }
            return;
        }
        //
        // do nothing
        //
        void OnTextDialogNeutral(object dialog, DialogClickEventArgs clickEvent)
        {
            // Nothing is written back; the AlertDialog closes itself when the button is pressed.
            return;
        }
        //
        // done selecting a list item
        //
        void OnSelectionDialogOk(object dialog, DialogClickEventArgs clickEvent)
        {
            // Which is the index of the tapped item. A tap in a single-choice list does not close
            // the dialog, so it is dismissed here.
            optionList[clickedPosition].paramSelected = clickEvent.Which;
            ((AlertDialog)dialog).Dismiss();
            ((BaseAdapter)lv.Adapter).NotifyDataSetChanged();
            return;
        }
        //
        // text field editor to edit in dialog
        //
        void MakeEditDialog(string msg, string fld)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetMessage(msg);
            // The editor starts with fld, shows no suggestions and offers a Done action that
            // reaches OnTextEditFinish.
            EditText textEdit = new EditText(this);
            textEdit.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            textEdit.EditorAction += OnTextEditFinish;
            textEdit.InputType = Android.Text.InputTypes.TextFlagNoSuggestions;
            textEdit.Text = fld;
            builder.SetView(textEdit);
            builder.SetNeutralButton(StringTable.GetString2(7972), OnTextDialogNeutral);
            editDialog = builder.Show();
        }
        //
        // selectlist editor to edit in dialog
        //
        void MakeSelectDialog(OptionCell cell)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(cell.paramHdr);
            // Starts with the cell's current selection checked; a tap commits it through
            // OnSelectionDialogOk.
            builder.SetSingleChoiceItems(cell.paramList, cell.paramSelected, OnSelectionDialogOk);
            builder.SetNeutralButton(StringTable.GetString2(7972), OnTextDialogNeutral);
            AlertDialog dialog = builder.Show();
        }

        void OnListItemClick(object sender, AdapterView.ItemClickEventArgs itemClicked)
        {
            // Writes the clicked item's id and position to the console.
            Console.WriteLine(StringTable.GetString2(7985) + itemClicked.Id + StringTable.GetString2(7992) + itemClicked.Position);
            // Stored before any branch so the dialog handlers can find the row being edited.
            clickedPosition = itemClicked.Position;
            Intent intent;
            OptionCell cell = optionList[itemClicked.Position];
            // Clicks on disabled cells are ignored.
            if (cell.paramDisabled)
            {
            }
            else if (cell.cellType == OptionCell.CellType.Link)
            {
                // The cell's profileType picks the configuration section: 0 host, 1 emulation, 2
                // keyboard, 3 screen, 4 print, 5 toolbar. For example, a cell with profileType 4
                // sets firstObject to conf.print and falls through to OptionTable.
                switch (cell.profileType)
                {
                    case 0:
                        so.firstObject = conf.HostProfile;
                        break;
                    case 1:
                        so.firstObject = conf.EmulationProfile;
                        break;
                    // Three screen row names open their own editors; any other screen row falls
                    // through to the generic OptionTable.
                    case 3:
                        so.firstObject = conf.screen;
                        if (cell.paramName.Equals(StringTable.GetString2(7833)))
                        {
                            intent = new Intent(this, typeof(ScreenColors));
                            intent.PutExtra("TITLE", cell.paramHdr);
                            intent.PutExtra("TEXTID", profile);
                            intent.PutExtra("LISTMODE", 3);
                            StartActivity(intent);
                            return;
                        }
                        else if (cell.paramName.Equals(StringTable.GetString2(7883)))
                        {
                            intent = new Intent(this, typeof(ScreenSgr));
                            intent.PutExtra(StringTable.GetString2(1357), cell.paramHdr);
                            intent.PutExtra(StringTable.GetString2(1211), profile);
                            intent.PutExtra(StringTable.GetString2(1407), conf.EmulationProfile.type.Equals(StringTable.GetString2(7294)));
                            StartActivity(intent);
                            return;
                        }
                        else if (cell.paramName.Equals(StringTable.GetString2(7858)))
                        {
                            intent = new Intent(this, typeof(ScreenVipAtr));
                            intent.PutExtra(StringTable.GetString2(1357), cell.paramHdr);
                            intent.PutExtra(StringTable.GetString2(1211), profile);
                            StartActivity(intent);
                            return;
                        }
                        break;
                    case 5:
                        // Clears the change flag and key bar cells first, so FnKeyBarSetup does
                        // not reuse state from an earlier edit.
                        so.hasChanges = false;
                        so.keyBarCells = null;
                        so.firstObject = conf.toolbar;
                        intent = new Intent(this, typeof(FnKeyBarSetup));
                        intent.PutExtra(StringTable.GetString2(1357), cell.paramHdr);
                        intent.PutExtra(StringTable.GetString2(1211), profile);
                        intent.PutExtra(StringTable.GetString2(8013), false);
                        StartActivity(intent);
                        return;
                    case 4:
                        so.firstObject = conf.print;
                        break;
                    case 2:
                        so.firstObject = conf.keyboard;
                        break;
                    default:
                        // An unknown profileType starts no activity.
                        return;
                }
                // Generic editor, passed the row name, its header and the profile name; it finds
                // the section through the firstObject set above.
                intent = new Intent(this, typeof(OptionTable));
                intent.PutExtra(StringTable.GetString2(1338), cell.paramName);
                intent.PutExtra(StringTable.GetString2(1357), cell.paramHdr);
                intent.PutExtra(StringTable.GetString2(1211), profile);
                StartActivity(intent);
            }
            return;
        }
        //
        // title bar menu
        //
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The subtitle is set when the menu is created and shows the profile name.
            ActionBar.Subtitle = profile;
            return true;
        }
        //
        // back key
        //
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Home is the up arrow enabled in OnCreate; Finish returns to the previous
                // activity.
                case Android.Resource.Id.Home:
                    Finish();
                    break;
            }
            // True is returned for every item, so the selection counts as handled.
            return true;
        }
        //
        // helpers
        //
        void msgBox(string msg, string caption)
        {
            Toast.MakeText(this, caption, ToastLength.Short).Show();
        }
    }
}
