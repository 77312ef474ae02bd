/*
 * Edits the function-key bars of the current toolbar as a flat list of cells. Header cells start
 * each bar, and key cells either hold their own FnKey or point into pFnKeys by unit, section and
 * row. In edit mode the activity works on the list kept in SharedObjects.keyBarCells, so edits
 * survive reopening, and on Back or Home updateProfile writes the cells back into the toolbar and
 * saves it. In template mode, started by this same class through StartActivityForResult, it lists
 * keys from several profiles with duplicates removed and lets the user tick several. sortOut then
 * hands the ticked keys back through SharedObjects.secondObject with Result.Ok. OnActivityResult
 * in the edit-mode instance splices them in after the checked key or into a newly appended bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text.Method;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using no.gallavo.glink.config;
using no.gallavo.glinkui;
using no.gallavo.glink;
using Glink.Internal;

namespace GlinkI
{
    [Activity(Label = "FnKeyBarSetup")]
    public class FnKeyBarSetup : Activity
    {
        /// <summary>
        /// Application-wide object that carries data between activities: the toolbar (firstObject),
        /// the picked keys (secondObject), the persisted cell list and the unsaved-changes flag.
        /// </summary>
        SharedObjects shared;
        ListView lvFnKeys;
        GlinkControl gc;
        GlinkMain glmain;
        ToolBar orgToolBar;
        // One list of key pages per toolbar
        List<List<FnKey>>[] pFnKeys;
        /// <summary>
        /// Rows shown by the list view, in the same order, so CheckedItemPosition indexes straight
        /// into this list; in edit mode it is the same list object as shared.keyBarCells.
        /// </summary>
        List<FnKeyBarCell> cells;

        /// <summary>
        /// These ids serve as menu item ids, and SELECT_BAR and NEW_BAR are also the request codes
        /// that OnActivityResult uses to tell the two kinds of template-mode child apart.
        /// </summary>
        private const int SELECT_BAR = 1;
        private const int DONE_IDX   = 2;
        private const int EDIT_KEY   = 3;
        private const int DEL_KEY    = 4;
        private const int INSERT_KEY = 5;
        private const int NEW_BAR    = 6;
        private const int EXPORT_IDX = 7;
        private const int HELP_IDX   = 99;

        AlertDialog petInfo = null;

        /// <summary>
        /// Key most recently hidden by deleteCurrent, kept so Paste can insert it again; while it
        /// is null the Paste item is not offered.
        /// </summary>
        FnKey kAdded = null;
        /// <summary>
        /// Button scale strings as first loaded, compared in updateProfile so that a scale change
        /// alone still counts as a change to save.
        /// </summary>
        internal string initialScaleX, initialScaleY;
        /// <summary>
        /// True when this instance is the picker started by createNewBar; OnCreate reads it from
        /// the intent before anything else uses it.
        /// </summary>
        bool bIsTemplate = true;


        /// <summary>
        /// The mode is read before pFnKeys is sized and before initFnKeyBar runs, because both
        /// depend on it. Template mode reserves six units although prepareTemplateBar fills only
        /// units 1 to 3, and edit mode uses unit 0 alone.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            shared = (SharedObjects)ApplicationContext;
            gc = shared.currentControl;
            glmain = gc.glmain;
            ActionBar.Title = Intent.GetStringExtra(StringTable.GetString2(1357));
            ActionBar.Subtitle = Intent.GetStringExtra(StringTable.GetString2(1211));
            bIsTemplate = Intent.GetBooleanExtra(StringTable.GetString2(8013), false);
            if(bIsTemplate)
                pFnKeys = new List<List<FnKey>>[6];
            else
                pFnKeys = new List<List<FnKey>>[1];
            orgToolBar = (ToolBar)shared.firstObject;
            initFnKeyBar();

            SetContentView(GlinkUI.Resource.Layout.pFnKeyBarSetup);

            lvFnKeys = FindViewById<ListView>(GlinkUI.Resource.Id.glFnKeyBarList);
            // We only allow multiple selections while editing templates
            lvFnKeys.ChoiceMode = bIsTemplate?ChoiceMode.Multiple:ChoiceMode.Single;

            lvFnKeys.Adapter = new FnKeyBarAdapter(this, pFnKeys, cells);
            lvFnKeys.ItemClick += onItemClick;
            // On a freshly built edit list the first cell is the header of bar 1, so position
            // pFnKeys[0][0].Count is the last key of the first bar; with 4 keys on page 0 the keys
            // sit at 1 to 4 and position 4 is checked.
            if(!bIsTemplate)
                lvFnKeys.SetItemChecked(pFnKeys[0][0].Count, true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        /// <summary>
        /// A template-mode child that closes with nothing ticked never calls SetResult, so its
        /// result stays Canceled and nothing is inserted here.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode == Result.Canceled)
                return;
            switch (requestCode)
            {
                case SELECT_BAR:
                case NEW_BAR:
                    appendList(requestCode == NEW_BAR);
                    break;
            }
        }

        /// <summary>
        /// Moves the single selection after an edit and marks the profile as changed. A negative
        /// position skips the selection step, which lets editFnKeyInfoDone pass -1 just to flag
        /// changes and redraw. A position past the end is clamped, so with 10 cells 12 becomes 9,
        /// and a header steps up to the cell above unless it is the first cell.
        /// </summary>
        private void setCheckItem(int checkedPos)
        {
            if (checkedPos >= 0)
            {
                int l = cells.Count;
                if (checkedPos >= l)
                    checkedPos = l - 1;
                if ((cells[checkedPos].kind != FnKeyBarCell.KEY) && checkedPos > 0)
                    // Only keys can be selected, move to the item above
                    checkedPos--;
                // After toggling the Checked state the CheckedItemPosition changes
                lvFnKeys.SetItemChecked(checkedPos, true);
                lvFnKeys.SmoothScrollToPosition(checkedPos);
            }
            // Set info showing we have unsaved changes
            shared.hasChanges = true;
            ((BaseAdapter)lvFnKeys.Adapter).NotifyDataSetChanged();
        }

        /// <summary>
        /// Inserts the keys from shared.secondObject after a position, tags them all with that
        /// position's section, and selects the last inserted one. With bNew a header is appended
        /// first, for the section one past the last cell's section and titled with that number plus
        /// one. For example, if the last cell is in section 2, the new header is section 3 and its
        /// title ends in 4.
        /// </summary>
        private void appendList(bool bNew)
        {
            int lastIdx;

            if(bNew)
            {
                // At bottom of cells
                lastIdx = cells.Count - 1;
                // Append new bar
                int row = cells[lastIdx].section + 1;
                cells.Add(new FnKeyBarCell(row, Texts.getText(Texts.SECTION_U) + StringTable.GetString2(7339) + (row + 1)));
                lastIdx++;
            }
            else
            {
                // In the middle
                lastIdx = lvFnKeys.CheckedItemPosition;
            }

            // Fetch clipboard
            List<FnKey> clipBoard = (List<FnKey>)shared.secondObject;
            // Get FnKey Bar (row) of element lastIdx
            int currRow = cells[lastIdx].section;
            for (int i = 0; i < clipBoard.Count(); i++)
            {
                // The pre-increment places each key after the previous one, which keeps the
                // clipboard order and leaves lastIdx on the last inserted cell.
                cells.Insert(++lastIdx, new FnKeyBarCell(currRow, clipBoard[i], false));
            }

            setCheckItem(lastIdx);
        }

        /// <summary>
        /// Collects the keys of all ticked cells in list order for the parent, skipping cells that
        /// point at a unit that was never loaded. If nothing is ticked, neither the clipboard nor
        /// the result is set, so the parent sees a cancel.
        /// </summary>
        private void sortOut()
        {
            List<FnKey> fnKeysOut = new List<FnKey>();
            bool bAny = false;

            for (int i = 0; i < cells.Count; i++)
            {
                FnKeyBarCell c = cells[i];
                if (c.isChecked)
                {
                    FnKey k;
                    if (c.fnKey != null)
                        k = c.fnKey;
                    else
                        if(pFnKeys[c.unit] == null)
                            continue;
                        else
                            k = pFnKeys[c.unit][c.section][c.row];
                    fnKeysOut.Add(k);
                    bAny = true;
                }
            }
            if(bAny)
            {
                shared.secondObject = fnKeysOut;
                SetResult(Result.Ok);
            }
        }

        /// <summary>
        /// Rebuilt on each InvalidateOptionsMenu call, which is how Done follows the ticks in
        /// template mode and Paste appears after a key is hidden.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if(bIsTemplate)
            {
                if(anyItemChecked())
                    addMenuItem(menu, DONE_IDX, Texts.getText(Texts.KEYBAR_UPDATE), ShowAsAction.Always, 0, true);
            }
            else
            {
                addMenuItem(menu, SELECT_BAR, Texts.getText(Texts.KEYBAR_INSERT), ShowAsAction.Always, 0, true);

                if (kAdded != null)
                    addMenuItem(menu, INSERT_KEY, Texts.getText(Texts.PASTE), ShowAsAction.Always, 0, true);

                addMenuItem(menu, EDIT_KEY, Texts.getText(Texts.KEYBAR_MODIFY), ShowAsAction.Never, 0, true);
                addMenuItem(menu, DEL_KEY, Texts.getText(Texts.KEYBAR_HIDE), ShowAsAction.Never, 0, true);
                addMenuItem(menu, NEW_BAR, Texts.getText(Texts.KEYBAR_NEW), ShowAsAction.Never, 0, true);
                addMenuItem(menu, EXPORT_IDX, Texts.getText(Texts.KEYBAR_EXPORT), ShowAsAction.Never, 0, true);
                addMenuItem(menu, HELP_IDX, Texts.getText(Texts.A_HELP), ShowAsAction.Never, 0, true);
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;

            switch (id)
            {
                // Home saves through updateProfile before closing; in template mode updateProfile
                // returns at once, so the child finishes without a result.
                case Android.Resource.Id.Home:
                    updateProfile(orgToolBar);
                    Finish();
                    break;

                case SELECT_BAR:
                    createNewBar(false);
                    break;

                case NEW_BAR:
                    createNewBar(true);
                    break;

                case EDIT_KEY:
                    editFnKeyInfo();
                    break;

                case DEL_KEY:
                    deleteCurrent();
                    break;

                case INSERT_KEY:
                    insertKey();
                    break;

                case DONE_IDX:
                    // sortOut must set the result before Finish for the parent to receive the
                    // picked keys.
                    sortOut();
                    Finish();
                    break;

                case EXPORT_IDX:
                    new KeyExportAction(shared.ViewController, this);
                    break;

                case HELP_IDX:
                    Intent info = new Intent(this, typeof(WebHelp));
                    info.PutExtra(StringTable.GetString2(312), StringTable.GetString2(8918));
                    StartActivity(info);
                    break;

            }
            return true;
        }

        #region Menu button actions
        /// <summary>
        /// Starts this activity again in template mode; the request code tells OnActivityResult
        /// whether the picked keys form a new bar or go after the checked key.
        /// </summary>
        private void createNewBar(bool bNew)
        {
            Intent select = new Intent(this, typeof(FnKeyBarSetup));
            select.PutExtra(StringTable.GetString2(1357), bNew?Texts.getText(Texts.KEYBAR_NEW):Texts.getText(Texts.KEYBAR_SELECT));
            select.PutExtra(StringTable.GetString2(1211), Texts.getText(Texts.KEYBAR_SEL_SUB));
            select.PutExtra(StringTable.GetString2(8013), true);
            StartActivityForResult(select, bNew? NEW_BAR : SELECT_BAR);
        }

        /// <summary>
        /// An icon id of zero or less leaves the item without an icon, and visible true keeps the
        /// default visibility.
        /// </summary>
        private void addMenuItem(IMenu menu, int id, string title, ShowAsAction showAs, int icon, bool visible)
        {
            IMenuItem mi = menu.Add(0, id, 0, title);
            mi.SetShowAsAction(showAs);
            if (icon > 0)
                mi.SetIcon(icon);
            if (!visible)
                mi.SetVisible(visible);
        }

        /// <summary>
        /// Only cells created in select mode toggle their tick, and the menu is rebuilt so that
        /// Done shows or hides with the ticks; in edit mode the single-choice list handles
        /// selection itself.
        /// </summary>
        private void onItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (cells[e.Position].selectMode)
            {
                cells[e.Position].isChecked = !cells[e.Position].isChecked;
                InvalidateOptionsMenu();
                ((BaseAdapter)lvFnKeys.Adapter).NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Resolves the checked cell to its FnKey: null for a header, the cell's own key for an
        /// inserted key, and otherwise the pFnKeys entry by unit, page and row.
        /// </summary>
        private FnKey selectedFnKey()
        {
            FnKeyBarCell c = cells[lvFnKeys.CheckedItemPosition];
            if (c.kind != FnKeyBarCell.KEY)
                return null;
            if (c.fnKey != null)
                return c.fnKey;
            return pFnKeys[c.unit][c.section][c.row];
        }

        /// <summary>
        /// Pastes the last hidden key just after the checked cell, in that cell's bar, and selects
        /// it; kAdded is not cleared, so the same key can be pasted again.
        /// </summary>
        private void insertKey()
        {
            // Find insertion point
            int currPos = lvFnKeys.CheckedItemPosition + 1;
            int currRow = cells[lvFnKeys.CheckedItemPosition].section;
            cells.Insert(currPos, new FnKeyBarCell(currRow, kAdded, false));

            setCheckItem(currPos);
        }

        /// <summary>
        /// Hides the checked key by removing its cell, keeping the FnKey in kAdded for Paste;
        /// headers are left alone because selectedFnKey returns null for them. Reusing the same
        /// position selects the cell that moved up into it, or the last cell if the removed one was
        /// at the end.
        /// </summary>
        private void deleteCurrent()
        {
            kAdded = selectedFnKey();
            if (kAdded == null)
                return;
            int currPos = lvFnKeys.CheckedItemPosition;
            cells.RemoveAt(lvFnKeys.CheckedItemPosition);
            setCheckItem(currPos);
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// Shows a dialog with the key's label read-only and its action editable, and extended keys
        /// get a layout that also edits Extra. The dialog is kept in petInfo because
        /// editFnKeyInfoDone reads the edited fields back from it.
        /// </summary>
        private void editFnKeyInfo()
        {
            if (cells[lvFnKeys.CheckedItemPosition].kind != FnKeyBarCell.KEY)
                // Can only edit KEY items
                return;
            FnKey k = selectedFnKey();

            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            if (!k.IsExtended)
                builder.SetMessage(Texts.getText(Texts.KEYBAR_MODIFY));
            FrameLayout fs = new FrameLayout(this);
            int d = k.IsExtended?Resource.Layout.keySetup:Resource.Layout.keySetupNoAction;
            View view = LayoutInflater.Inflate(d, fs);
            view.FindViewById<TextView>(Resource.Id.glKeyLabelVal).Text = Texts.getText(Texts.SEND_MSG);
            view.FindViewById<TextView>(Resource.Id.glConStringName).Text = Texts.getText(Texts.KEY_LABEL);
            view.FindViewById<TextView>(Resource.Id.glConString).Text = k.Label;
            view.FindViewById<EditText>(Resource.Id.glGlKeyLabel).Text = k.Action;
            // Places the caret after the existing text so that typing appends to it.
            view.FindViewById<EditText>(Resource.Id.glGlKeyLabel).SetSelection(k.Action.Length);
            if (k.IsExtended)
            {
                view.FindViewById<TextView>(Resource.Id.glMenuLabel).Text = Texts.getText(Texts.KEY_KEY);
                view.FindViewById<EditText>(Resource.Id.glMenuLabelVal).Text = k.Extra;
                view.FindViewById<EditText>(Resource.Id.glMenuLabelVal).SetSelection(k.Extra.Length);
            }
            builder.SetView(view);
            builder.SetPositiveButton(Texts.getText(Texts.OK), editFnKeyInfoDone)
            .SetNeutralButton(Texts.getText(Texts.CANCEL), editFnKeyInfoCancel);
            petInfo = builder.Show();
        }

        /// <summary>
        /// Writes the edits into the same FnKey object, so cells and pFnKeys see them without a
        /// rebuild; the key is looked up again from the checked position. A changed Extra only sets
        /// the flag, while a changed Action goes through setCheckItem(-1), which also redraws the
        /// list.
        /// </summary>
        private void editFnKeyInfoDone(Object sender, DialogClickEventArgs e)
        {
            FnKey k = selectedFnKey();
            if (k.IsExtended)
            {
                string s = petInfo.FindViewById<EditText>(Resource.Id.glMenuLabelVal).Text;
                if (!s.Equals(k.Extra))
                {
                    k.Extra = s;
                    shared.hasChanges = true;
                }
            }

            string s2 = petInfo.FindViewById<EditText>(Resource.Id.glGlKeyLabel).Text;
            if (s2.Equals(k.Action))
                return;
            k.Action = s2;
            setCheckItem(-1);
        }

        private void editFnKeyInfoCancel(Object sender, DialogClickEventArgs e)
        {
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Stops at the first ticked cell; drives whether Done is offered.
        /// </summary>
        private bool anyItemChecked()
        {
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].isChecked)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Template mode only builds the picker list. In edit mode the first run builds the cells
        /// from the toolbar and stores them in shared.keyBarCells. Later runs reuse that list with
        /// its earlier inserts and hides, and only reload pFnKeys[0] so that cells pointing into it
        /// resolve again.
        /// </summary>
        private void initFnKeyBar()
        {
            initialScaleX = orgToolBar.buttonScaleX;
            initialScaleY = orgToolBar.buttonScaleY;

            if(bIsTemplate)
            {
                // List the templates to pick bars from
                prepareTemplateBar();
                return;
            }

            if(shared.keyBarCells == null)
            {
                // Not used yet
                shared.keyBarCells = new List<FnKeyBarCell>();
                cells = shared.keyBarCells;
                setupProfile(orgToolBar, 0);
            }
            else
            {
                // Add existing information
                pFnKeys[0] = FnKey.LoadKeyPages(orgToolBar);
                cells = shared.keyBarCells;
            }
        }

        /// <summary>
        /// Loads the toolbar's key pages into pFnKeys[pos] and appends one cell per key,
        /// referencing that unit, page and row. In edit mode every page gets a header titled with
        /// its 1-based number. In template mode a non-null name adds one header per page with that
        /// name, so string.Empty gives blank separators and null gives none.
        /// </summary>
        private void setupProfile (ToolBar toolBar, int pos, string profileTemplateName = null)
        {
            pFnKeys[pos] = FnKey.LoadKeyPages(toolBar);

            for(int j = 0; j < pFnKeys[pos].Count(); j++)
            {
                if(!bIsTemplate) {
                    profileTemplateName = Texts.getText(Texts.SECTION_U) + StringTable.GetString2(7339) + (j + 1);
                }
                if(profileTemplateName != null)
                    cells.Add(new FnKeyBarCell(j, profileTemplateName));
                for(int i = 0; i < pFnKeys[pos][j].Count(); i++)
                {
                    cells.Add(new FnKeyBarCell(pos, j, i, bIsTemplate));
                }
            }
        }

        /// <summary>
        /// Builds the picker list: first one key made from a fixed string, then the toolbar's own
        /// template in unit 1, then a titled block from a second named profile in unit 2. Unit 3
        /// holds the profile chosen by the connection type. Units 0, 4 and 5 stay null, which is
        /// why code that indexes pFnKeys skips null units.
        /// </summary>
        private void prepareTemplateBar()
        {
            cells = new List<FnKeyBarCell>();
            cells.Add(new FnKeyBarCell(0, new FnKey(StringTable.GetString2(8965)), bIsTemplate));

            ToolBar t = (ToolBar)Profile.findProfile(glmain, orgToolBar.templateName, 5, false);
            setupProfile(t, 1, string.Empty);

            // Add second one
            cells.Add(new FnKeyBarCell(0, Texts.getText(Texts.KEYBAR_6_TITLE)));
            t = (ToolBar)Profile.findProfile(glmain, StringTable.GetString2(8984), 5, false);
            setupProfile(t, 2, null);

            // Add third one
            t = (ToolBar)Profile.findProfile(glmain, StringTable.GetString2(2018) + shared.configuration.com.type, 5, false);
            setupProfile(t, 3, string.Empty);

            // Remove keys already listed above
            cleanUpProfiles();
        }

        /// <summary>
        /// Tells whether the key at pos repeats one listed earlier, so the picker shows each key
        /// only once. Headers and cells with their own FnKey are never flagged. Keys match on
        /// KeyCode alone, except for KeyCode 195, where the Action must match as well.
        /// </summary>
        private bool compareFnKey(int pos)
        {
            FnKeyBarCell c = cells[pos];
            if(c.kind != FnKeyBarCell.KEY)
                return false;
            if(c.fnKey != null)
                return false;
            FnKey t = pFnKeys[c.unit][c.section][c.row];
            // Check all FnKeys above pos

            for(int i = 0; i < pos; i++)
            {
                c = cells[i];
                if(c.fnKey != null)
                    continue;
                if(pFnKeys[c.unit] == null)
                    continue;
                FnKey k = pFnKeys[c.unit][c.section][c.row];
                if (t.KeyCode == k.KeyCode)
                {
                    if (k.KeyCode == 195)
                    {
                        if (t.Action.Equals(k.Action))
                            return true;
                    }
                    else
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// All flags are computed against the full list before anything is removed, so the first
        /// occurrence of each key stays. Removal runs from the end so that the indices of cells
        /// still to be removed do not shift.
        /// </summary>
        private void cleanUpProfiles()
        {

            bool[] removeIt = new bool[cells.Count()];
            for(int i = cells.Count()-1; i >= 0; i--)
            {
                removeIt[i] = compareFnKey(i);
            }

            for(int i = cells.Count()-1; i >= 0; i--)
            {
                if(removeIt[i])
                {
                    cells.RemoveAt(i);
                }
            }
        }
        #endregion

        #region Update old profiles
        /// <summary>
        /// When something changed, this rebuilds the toolbar's stored values from the key cells,
        /// then saves and sets it up again; cells of a unit that was never loaded are skipped. Bars
        /// are renumbered in the order their sections appear. For example, keys in sections 0, 0
        /// and 2 are stored under GetConfigKey(0) with suffixes 0 and 1, and under GetConfigKey(1)
        /// with suffix 0. A bar whose keys were all hidden drops out.
        /// </summary>
        private void updateProfile (ToolBar toolBar)
        {
            if(!initialScaleX.Equals(orgToolBar.buttonScaleX)) {
                // Toolbar changed
                shared.hasChanges = true;
            }
            if(!initialScaleY.Equals(orgToolBar.buttonScaleY)) {
                // Toolbar changed
                shared.hasChanges = true;
            }
            if(bIsTemplate || !shared.hasChanges) {
                return;
            }
            // Name not to be changed
            string name = toolBar.templateName;
            // The scales are read before the clear and written back with setValue afterwards, like
            // the name, so they survive it.
            string scaleX = toolBar.buttonScaleX;
            string scaleY = toolBar.buttonScaleY;

            // Clear
            toolBar.values.Clear();

            // Reset to original name
            toolBar.templateName = name;

            // Update FN key bar
            FnKey k;
            FnKeyBarCell c;

            int j = 0;
            int idx = -1;
            int last = -1;
            for(int i = 0; i < cells.Count(); i++)
            {
                c = cells[i];
                if((c.kind != FnKeyBarCell.KEY))
                    continue;
                if(c.fnKey != null)
                    k = c.fnKey;
                else
                {
                    // Saved template Initially not set
                    if (pFnKeys[c.unit] == null)
                        continue;
                    k = pFnKeys[c.unit][c.section][c.row];
                }

                // Inserted cells take their neighbour's section, so each bar's keys are contiguous
                // and a change of section marks the next bar; the key counter then restarts at 0.
                if(last != c.section)
                {
                    last = c.section;
                    idx++;
                    j = 0;
                }
                toolBar.values.Add(FnKey.GetConfigKey(idx) + j, k.ToConfigString());
                j++;
            }
            toolBar.setValue(StringTable.GetString2(8995), scaleX);
            toolBar.setValue(StringTable.GetString2(9036), scaleY);
            toolBar.Changed(true);
            toolBar.saveProfile(glmain);
            toolBar.setup(glmain);
        }
        #endregion

        /// <summary>
        /// Back saves the same way as Home, and a template-mode child again finishes without a
        /// result.
        /// </summary>
        public override void OnBackPressed()
        {
            updateProfile(orgToolBar);
            Finish();
        }
    }
}
