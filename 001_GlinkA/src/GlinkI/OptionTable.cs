using Android.App;
using Android.OS;
using no.gallavo.glinkui;
using no.gallavo.glink;
using no.gallavo.glink.config;
using no.gallavo.glink.utils;
using GlinkI.config;
using Glink.Internal;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Android.Views;
using Android.Content;
using Android.Widget;

using Profile = no.gallavo.glink.config.Profile;
using Path = System.IO.Path;
using Enumerable = System.Linq.Enumerable;

namespace GlinkI
{
	/// <summary>
	/// Activity class for notepres,general,terminal,keyboard,printer,mobile,wlan
	/// </summary>

	[Activity (Label = "OptionsTable")]			

	public class OptionTable : Activity
	{
		private SharedObjects sharedData;				// Our application state
		private ListView listView;
		private GlinkControl glControl;					// The current state of Glink
		private OptionPanel optionPanel;				// AppName helper providing lists
		internal string[][] optionLayout;					// List of AppName names
		private const int PAIR_SCANNER_ID = 1;			// Pair barcode scanner
		private const int HELP_MENU_ID = 99;
		private AlertDialog alrtDlg;						// AppName dialog
		private string paramType;							// Options group name, notepres, screen, keyboard etc
		private List<OptionCell> cellList = new List<OptionCell>();	// The contents of this parameter list
		private Profile profile;							// The current profile we use
		private GlinkMain glmain;
		private int paramCellPos = -1;						// Selected Tbl Position
		private bool isGeneralOptions;						// true if General options
		private bool isTerminalOptions;						// true if Terminal options
		private bool isDatastream;							// true if Datastream is used
		/// <summary>
		/// Load from a range of text IDs
		/// </summary>
		private static String TEXT_RANGE = StringTable.GetString2 (8342);
		/// <summary>
		/// List of available .txt files
		/// </summary>
		private static String TXT_LIST = StringTable.GetString2 (8353);
		/// <summary>
		/// Scan list
		/// </summary>
		private static String SCAN_LIST = StringTable.GetString2 (8376);
		/// <summary>
		/// From file list
		/// </summary>
		private static String FROM_FILE = StringTable.GetString2 (8397);

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			Window.SetSoftInputMode (Android.Views.SoftInput.AdjustPan);
			ActionBar.Title = Intent.GetStringExtra ("title");
			ActionBar.Subtitle = Intent.GetStringExtra ("session");

			paramType = Intent.GetStringExtra ("type");

			isGeneralOptions = paramType.Equals ("general");
			isTerminalOptions = paramType.Equals ("terminal");
			// Glink common resources for GUI
			setOptions (paramType);
			sharedData = (SharedObjects)this.ApplicationContext;
			glControl = sharedData.currentControl;
			profile = (Profile)sharedData.firstObject;
			glmain = glControl.glmain;

			// Set our view from the "main" layout resource
			SetContentView (Resource.Layout.OptionTable);

			listView = FindViewById<ListView> (Resource.Id.optionsTbl);

			// Show the elements in a ListView
			listView.ItemsCanFocus = false;
			listView.DescendantFocusability = DescendantFocusability.AfterDescendants;
			listView.Focusable = false;
			listView.ChoiceMode = ChoiceMode.Single;

			// The adapter is bound before setupAppNameList fills cellList.
			listView.Adapter = new OptionTableAdapter (this, cellList);
			listView.ItemClick += listItemClick;

			// Setup our list
			setupAppNameList ();
			// If this is terminaloptions, we need to know whether Datastream is used
			if (isTerminalOptions) {
				isDatastream = profile.getBoolValue ("");
			}

			// show Home and With a "back" arrow
			ActionBar.SetDisplayHomeAsUpEnabled (true);
		}

		/// <summary>
		/// Sets the type of thisoptions.
		/// </summary>
		/// <param name="paramType">Param type.</param>
		private void setOptions (string paramType)
		{
			// The panel class is looked up case-insensitively by the "type" extra. If it is not
			// found, CreateInstance gets null and throws. optionPanel and optionLayout then stay
			// null and the list stays empty.
			try {
				Type t = Type.GetType ("GlinkI.config." + paramType, false, true);
				optionPanel = (OptionPanel)Activator.CreateInstance (t);
			} catch (Exception) {
				return;
			}

			optionLayout = optionPanel.optionNames;
		}
		/// <summary>
		/// Raises the list item click event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event drived from ListView</param>
		void listItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			// This is stored before the disabled check. Both dialog handlers write back to the
			// cell at this position.
			paramCellPos = e.Position;

			if (cellList [e.Position].paramDisabled)
				return;		// Ignore, we cannot select this parameter, not the right Emulation.type

			if (cellList [e.Position].cellType == OptionCell.CellType.Text) {
				inputDialog (cellList [paramCellPos].paramHdr, cellList [paramCellPos].paramText,
				            cellList [paramCellPos].paramPassword);
			} else if (cellList [e.Position].cellType == OptionCell.CellType.Switch) {
				cellList [paramCellPos].paramChecked = !cellList [paramCellPos].paramChecked;

				((BaseAdapter)listView.Adapter).NotifyDataSetChanged ();

			} else if (cellList [e.Position].cellType == OptionCell.CellType.Selection) {
				selectionDialog (cellList [e.Position]);
			}
		}
		/// <summary>
		/// Handles the button "Done" when we have input parameters
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event.</param>
		private void inputDialog_Handler (object sender, TextView.EditorActionEventArgs e)
		{

			// ImeNull is accepted as well, so an Enter key that reports no IME action also commits
			// the text.
			if ((e.ActionId == Android.Views.InputMethods.ImeAction.Done)
				|| (e.ActionId == Android.Views.InputMethods.ImeAction.ImeNull))
				if (paramCellPos >= 0) {
					cellList [paramCellPos].paramText = ((EditText)sender).Text;
					// Reset after storing, so a second Done event for the same dialog writes
					// nothing.
					paramCellPos = -1;

					((BaseAdapter)listView.Adapter).NotifyDataSetChanged ();
					alrtDlg.Dismiss ();
				}
		}
		/// <summary>
		/// Handles the Cancel button if we have input parameters
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event.</param>
		private void inputDialogNeutralHandler (object sender, DialogClickEventArgs e)
		{
			// Just ignore the inputdialog
		}
		/// <summary>
		/// Handles selection change.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event.</param>
		private void selectionDialog_Handler (object sender, DialogClickEventArgs e)
		{
			// A tap commits the selection at once. There is no confirm button.
			cellList [paramCellPos].paramSelected = e.Which;
			((AlertDialog)sender).Dismiss ();

			((BaseAdapter)listView.Adapter).NotifyDataSetChanged ();
			if (isTerminalOptions)
				InvalidateOptionsMenu ();
		}
		/// <summary>
		/// Gets the user input for a control element
		/// </summary>
		/// <param name="hdr">Description of the Control element field</param>
		/// <param name="text">Control element that will be updated</param>
		/// <param name="pwFlag">True if the text is to be entered as a password</param>
		private void inputDialog (string hdr, string text, bool pwFlag)
		{
			AlertDialog.Builder dialog = new AlertDialog.Builder (this);
			dialog.SetMessage (hdr);
			EditText pbox = new EditText (this);
			pbox.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
			pbox.EditorAction += inputDialog_Handler;

			pbox.InputType = Android.Text.InputTypes.TextFlagNoSuggestions;
			// Android applies the password variation only together with ClassText.
			if (pwFlag)
				pbox.InputType = pbox.InputType
					| Android.Text.InputTypes.ClassText
					| Android.Text.InputTypes.TextVariationPassword;

			pbox.Text = text;
			dialog.SetView (pbox);

			dialog.SetNeutralButton (Texts.getText (5062), inputDialogNeutralHandler);
			alrtDlg = dialog.Show ();
		}

		/// <summary>
		/// Gets the selected Control element
		/// </summary>
		/// <param name="po">Control element that will be updated</param>
		private void selectionDialog (OptionCell po)
		{
			AlertDialog.Builder dialog = new AlertDialog.Builder (this);
			dialog.SetTitle (po.paramHdr);

			dialog.SetSingleChoiceItems (po.paramList, po.paramSelected, selectionDialog_Handler);

			dialog.SetNeutralButton (Texts.getText (5062), inputDialogNeutralHandler);
			dialog.Show ();
		}
		/// <summary>
		/// Creates the options menu.
		/// </summary>
		/// <param name="menu">Menu.</param>
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			// The pair scanner item depends on the first cell having index 2 selected.
			// selectionDialog_Handler rebuilds the menu after every terminal selection change.
			if (isTerminalOptions)
				if (cellList [0].paramSelected == 2)
					addMenuItem (menu, PAIR_SCANNER_ID, Texts.getText (5222),
					             ShowAsAction.Always | ShowAsAction.WithText, Resource.Drawable.ic_scanner, true);

			addMenuItem (menu, HELP_MENU_ID, Texts.getText (5014), ShowAsAction.WithText, Resource.Drawable.ic_help, true);
			return true;
		}
		/// <summary>
		/// Adds a menu item.
		/// </summary>
		/// <param name="menu">Menu.</param>
		/// <param name="id">Item id.</param>
		/// <param name="title">Item title.</param>
		/// <param name="action">How the item is shown in the action bar.</param>
		/// <param name="icon">Icon resource, 0 if none.</param>
		/// <param name="visible">True if the item is visible.</param>
		private void addMenuItem (IMenu menu, int id, string title, ShowAsAction action, int icon, bool visible)
		{
			IMenuItem item = menu.Add (0, id, 0, title);
			item.SetShowAsAction (action);
			// An icon of 0 or less means no icon.
			if (icon > 0)
				item.SetIcon (icon);
			// Items are visible by default, so only hiding needs a call.
			if (!visible)
				item.SetVisible (visible);
		}
		/// <summary>
		/// Handles the selected menu item.
		/// </summary>
		/// <param name="item">Item.</param>
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			Intent intent = null;

			switch (item.ItemId) {
			case Android.Resource.Id.Home:
				Finish ();
				break;
			case PAIR_SCANNER_ID:
				intent = new Intent (this, typeof(ScanApiPairing));
				intent.PutExtra ("session", glControl.glmain.dlgBase.sessionName);
				StartActivity (intent);
				break;
			case HELP_MENU_ID:
				intent = new Intent (this, typeof(WebHelp));
				intent.PutExtra (StringTable.GetString2 (312),
				                 StringTable.GetString2 (8055) + optionPanel.help + StringTable.GetString2 (1314));
				intent.PutExtra ("session", Intent.GetStringExtra ("session"));
				StartActivity (intent);
				break;
			}
			// Every item counts as handled, including unknown IDs.
			return true;
		}

		protected override void OnStop ()
		{
			// Options are saved on every stop. This covers leaving the screen and being sent to
			// the background.
			SaveOptions ();
			base.OnStop ();
		}
		/// <summary>
		/// Shows the toast list.
		/// </summary>
		/// <param name="hdr">Hdr string key.</param>
		/// <param name="text">Text string key.</param>
		private void showToastList (String hdr, String text)
		{
			Toast.MakeText (this, text, ToastLength.Short).Show ();
		}
		/// <summary>
		/// Create the list that controls the contents and outlook of Appname Parameters. There is a number of parameter
		/// types (Cells)
		/// </summary>
		private void setupAppNameList ()
		{
			string cName = null;

			// There are no layout rows when the panel could not be created.
			if (optionLayout == null)
				return;

			for (int n = 0; n < optionLayout.Length; n++) {
				// Add section header if not first entry
				if ((n > 0) || (optionLayout [n] [0].Length > 0))
					cellList.Add (new OptionCell (optionLayout [n] [0], true));

				// Each section row holds its header at [0]. Option keys start at [2], hence Length
				// - 2 and k + 2.
				for (int k = 0; k < optionLayout [n].Length - 2; k++) {
					// Layout of v as used here: v[0] is the key and text name, v[1] is "boolean",
					// "integer" or "string", v[2] marks a selection, v[5] is the display list spec
					// and v[6] is the stored value list spec.
					string[] v = (string[])profile.options [optionLayout [n] [k + 2]];
					// Names missing from the profile are skipped without a cell.
					if (v == null)
						continue;

					// Get string from the resource (value v[0] is a symbolic name
					cName = Texts.getText (v [0]);

					if (cName.StartsWith (StringTable.GetString2 (8066))) {
						cName = " ";
					}
					// Select what type of value we have (s)witch, (c)hoice, etc
					if (v [1].Equals ("boolean")) {
						// Add switch cell
						cellList.Add (new OptionCell (v [0], cName, profile.getBoolValue (v [0])));

					} else {
						// Process possible Selection list first/only
						if (v [2] != null)
							if (v [2].Equals (StringTable.GetString2 (8096))) {
								System.Collections.ArrayList items = getOptions (v [5], false);
								// An empty or missing display list leaves this option without a
								// cell.
								if (items == null || items.Count == 0)
									continue; // Something wrong with our def. file

								int pos;

								// Get Current value (Integer)
								if (v [1].Equals ("integer"))
									pos = serachArrayList (profile.getIntValue (v [0]), v [6]);

								// Get Current Value (String)
								else if (v [1].Equals ("string"))
									pos = serachArrayList (profile.getStringValue (v [0]), v [6]);

								else
									pos = 0;

								cellList.Add (new OptionCell (v [0], cName, items, pos));

								continue;
							}

						// Add cell with current value and set type according to what "type" we really have
						cellList.Add (new OptionCell (v [0], cName,
						                (v [1].Equals ("integer") ? ""
						                + profile.getIntValue (v [0])
						                : profile.getStringValue (v [0]))));

					}
				}
			}
		}
		/// <summary>
		/// Converts text to Integer
		/// </summary>
		/// <param name="pos">Pos.</param>
		/// <param name="text">Text.</param>
		private int serachArrayList (int pos, string text)
		{
			if (text == null)
				return pos < 0 ? 0 : pos;
			System.Collections.ArrayList tal = getOptions (text, true);
			if (tal == null)
				return 0;

			for (var n = 0; n < tal.Count; n++)
				if (objectToInt (tal [n]) == pos)
					return n;
			return 0;
		}
		/// <summary>
		/// Converts text to Integer
		/// </summary>
		/// <param name="pos">Position</param>
		/// <param name="text">String used to display value in Textcell</param>
		private int serachArrayList (string pos, string text)
		{
			if (text == null)
				return 0;
			System.Collections.ArrayList tal = getOptions (text, true);
			if (tal == null)
				return 0;

			// A null entry matches only a null stored value. Otherwise the match uses Equals.
			for (var n = 0; n < tal.Count; n++)
				if (tal [n] == null) {
					if (pos == null)
						return n;
				} else if (tal [n].Equals (pos))
					return n;
			return 0;
		}
		/// <summary>
		/// Return current cell string value.
		/// </summary>
		/// <returns>The array list to string.</returns>
		/// <param name="pos">Position</param>
		/// <param name="text">Text.</param>
		private int showArrayListAsInt (int pos, string text)
		{
			if (text == null)
				return pos;
			System.Collections.ArrayList tal = getOptions (text, true);
			if (tal == null || (pos < 0) || (pos >= tal.Count))
				return 0;
			else
				return objectToInt (tal [pos]);
		}
		/// <summary>
		/// Return current cell string value.
		/// </summary>
		/// <returns>The array list to string.</returns>
		/// <param name="pos">Position</param>
		/// <param name="text">Text.</param>
		private string showArrayListAsString (int pos, string text)
		{
			if (text == null)
				return null;
			System.Collections.ArrayList tal = getOptions (text, true);
			if (tal == null || (pos < 0) || (pos >= tal.Count))
				return null;
			else
				return (String)tal [pos];
		}
		/// <summary>
		/// Takes the ecal text and return first part for option menu
		/// </summary>
		/// <returns>The ecal.</returns>
		/// <param name="text">Text.</param>
		private String getShortEcal (String text)
		{
			// Texts starting with text 4033 give a null short name. Otherwise the first word is
			// lowercased. Example: "Abc def" gives "abc".
			if (text.StartsWith (Texts.getText (4033)))
				return null;

			int n = text.IndexOf (' ');
			if (n > 0)
				return text.Substring (0, n).ToLower ();

			return text.ToLower ();
		}
		/// <summary>
		/// Load a range of texts n…m
		/// </summary>
		/// <returns>The text id.</returns>
		/// <param name="startTid">Text ID start</param>
		/// <param name="end">Text ID end</param>
		private int loadTextRange (int startTid, int end)
		{
			// Returns how many texts precede the first end marker, at most end.
			for (int n = 0; n < end; n++) {
				if (Texts.getText (startTid + n).StartsWith (StringTable.GetString2 (8141)))
					return n;
			}
			return end;
		}
		/// <summary>
		/// Gets list of available .txt files; none are provided.
		/// </summary>
		/// <returns>The txt list.</returns>
		/// <param name="shortName">True – list short name.</param>
		private ArrayList getTxtList (bool shortName)
		{
			return null;
		}
		/// <summary>
		/// Gets the scan list.
		/// </summary>
		/// <returns>The scan list.</returns>
		private System.Collections.ArrayList getScanList (bool shortName)
		{
			const int startNr = 6;
			const int endNr = 36;

			// 31 numbers ("6" to "36") follow the two fixed entries, so the list has 33 items.
			// Index 0 is None, 1 is Any and 2 is "6".
			int entries = (endNr - startNr) + 1;
			ArrayList retList = new ArrayList (entries);

			retList.Add (shortName? "None": Texts.getText (4358));
			retList.Add (shortName? "Any": Texts.getText (4357));

			for (var n = 0; n < entries; n++)
				retList.Add ("" + (startNr + n));
			return retList;
		}
		/// <summary>
		/// Decipher a range of text in FormatType : <start text="">n-<end text="">
		/// </end></start></summary>
		/// <returns>List of Strings.</returns>
		/// <param name="range">Format, Tid,Tid where Tid is a valid Textid.</param>
		private System.Collections.ArrayList getOptions (string range, bool shortName)
		{
			ArrayList optList = new ArrayList ();

			int index = 0;
			int entries = 0;

			if (range.StartsWith (FROM_FILE)) {
				var fName = range.Substring (FROM_FILE.Length);

				// For Emulation profiles of that type, the "Default" file name gets the type name
				// appended.
				if (profile.getType () == 1)
					if (((no.gallavo.glink.config.Emulation)profile).type.Equals (StringTable.GetString2 (1287)))
						if (fName.Equals ("Default"))
							fName += StringTable.GetString2 (1287);

				optList = OptionFile.getOptions (fName, shortName);

			} else if (range.StartsWith (TEXT_RANGE)) {			// Load from a textID range of texts
				int tid = 0;
				range = range.Substring (TEXT_RANGE.Length);		// Remove leading range prefix

				// Form "start,count": count texts are read from text ID start, but loadTextRange
				// stops early at the first text that starts with the end marker. Example: "100,5"
				// reads texts 100 to 104 at most.
				int delim = range.IndexOf (',');
				if (delim < 0) {

					// With no comma, the text of this single ID is itself a range spec and is
					// parsed again recursively.
					tid = objectToInt (range);			// First Textid
					range = Texts.getText (tid);		// Get text for this Textid
					return getOptions (range, shortName);

				}
				String end = range.Substring (delim + 1);	// Endtext ID as a string	
				entries = objectToInt (end);		// False, no or a textid of a texts range

				// A count that is zero, negative or not a number (objectToInt gives 0) drops the
				// whole option.
				if (entries <= 0)
					return null;					// Out of bounds, ignore this option

				range = range.Substring (0, delim);	// Removed trailing ",XXX" Endtext ID
				tid = objectToInt (range);			// First Textid
				entries = loadTextRange (tid, entries);

				for (var n = 0; n < entries; n++)
					optList.Add (shortName? 
					          getShortEcal (Texts.getText (tid++))
					          :
					          Texts.getText (tid++));
			} else if (range.StartsWith (TXT_LIST)) {
				optList = getTxtList (shortName);
			} else if (range.StartsWith (SCAN_LIST)) {
				optList = getScanList (shortName);
			} else {

				// Plain comma list: count the items first (commas plus one), then cut them off the
				// front one by one. Example: "a,b,c" gives 3 entries, then "a", "b" and "c". An
				// empty string gives one empty entry. The search starts at index + 1, so a comma
				// in the first position is not counted.
				entries = 0;
				while (index >= 0) {
					index = range.IndexOf (',', index + 1);
					entries++;
				}
				if (entries < 0)
					return null;				// Invalid internal coding
				// Split the range into seperate strings
				for (var n = 0; n < entries; n++) {
					index = range.IndexOf (',');
					// The last item has no trailing comma, so the whole remainder is added.
					if (index < 0) {
						optList.Add (range);
					} else {
						optList.Add (range.Substring (0, index));
						// Strip remaining data
						range = range.Substring (index + 1);
					}
				}
			}
			return optList;
		}

		/// <summary>
		/// Returns 0 for null, a non-string or an unparsable string. 0 is therefore both a valid
		/// value and the failure value.
		/// </summary>
		private int objectToInt (object range)
		{
			int value = 0;

			try {
				value = int.Parse ((String)range);

			} catch (Exception) {
			}

			return value;
		}
		/// <summary>
		/// Stores the changed options in the profile and saves it.
		/// </summary>
		internal void SaveOptions ()
		{
			String s;
			int paramPos;

			OptionCell po;
			String[] v;

			Boolean changed = false;
			String lName = StringTable.GetString2 (8153);

			for (var n = 0; n < Enumerable.Count (cellList); n++) {
				po = cellList [n];

				// Skip header cell Skip link cell
				if (po.cellType == OptionCell.CellType.Hdr
					|| po.cellType == OptionCell.CellType.Link)
					continue;

				// Get AppName options that is the cell name
				v = (string[])profile.options [po.paramName];
				if (v == null)
					continue;

				// Process Switch paramType
				if (po.cellType == OptionCell.CellType.Switch) {
					// Only values that differ from the profile are written. changed decides
					// whether the profile is saved once at the end.
					if (po.paramChecked != profile.getBoolValue (po.paramName)) {
						profile.setValue (po.paramName, po.paramChecked);
						changed = true;
					}
					continue;
				}

				// Process Selections
				if (po.cellType == OptionCell.CellType.Selection) {
					if (v [1].Equals ("integer")) {
						// Process integer paramType
						paramPos = showArrayListAsInt (po.paramSelected, v [6]);
						if (paramPos != profile.getIntValue (v [0])) {
							profile.setValue (v [0], paramPos);
							changed = true;
						}

					} else if (v [1].Equals ("string")) {
						// Process string paramType
						s = showArrayListAsString (po.paramSelected, v [6]);
						if (s == null) {
							if (profile.getStringValue (v [0]) != null) {
								profile.setValue (v [0], s);
								changed = true;
							}

						} else if (!s.Equals (profile.getStringValue (v [0]))) {
							profile.setValue (v [0], s);
							changed = true;
						}

						// Check if "language" is changed, then store initial so the extra language info is read
						if (v [0].Equals (lName) && changed) {
							// The setting and the language key are updated together, so the new
							// language texts are loaded.
							ImportConfigs.SetSetting (lName, s);	// Save for languages
							Texts.setLanguageKey (null, s);			// Load new language
						}
					}

					// Process text "normS" or integer "normI" inputs
				} else if (v [1].Equals ("string")) {
					s = profile.getStringValue (v [0]);
					if (s == null)
						s = "";

					String iName = po.paramText;

					if (po.paramPassword) {
						// Password text is transformed before both the comparison and the store,
						// so the profile holds the transformed form.
						iName = EncryptB.XorString (iName);

					}
					if (!iName.Equals (s)) {
						profile.setValue (v [0], iName);
						changed = true;

					}
				} else if (v [1].Equals ("integer")) {
					// Input that does not parse as an integer is dropped, and the profile keeps
					// its old value.
					if (!po.paramText.Equals ("" + profile.getIntValue (v [0])))
						try {
							paramPos = int.Parse (po.paramText);
							profile.setValue (v [0], paramPos);
							changed = true;

						} catch (Exception) {
						}
				}
			}

			if (changed) {
				profile.Changed (changed);
				profile.saveProfile (glmain);	// Save Profile and tell everyone about it
				// General options are pushed into static GUI settings. Emulation or Screen changes
				// are re-applied only when a screen exists.
				if (isGeneralOptions) {
					setGeneralOptions (profile);

				} else if (profile is no.gallavo.glink.config.Emulation ||
				           profile is no.gallavo.glink.config.Screen)
					// Update Standby-screen foreground, background and cursor color etc.
					if (glmain.screen != null)
						profile.setup (glmain);

			}
		}
		/// <summary>
		/// Setup GUI parameters
		/// </summary>
		/// <param name="profile">Profile.</param>
		public static void setGeneralOptions (Profile profile)
		{
			// Menus en Portrait or Landscape
			GlinkIViewController.menuOrientation =
				profile.getBoolValue ("orient") ? 1 : 0;

			// Current AppName GUI language
			GlinkIViewController.guiLanguage =
				profile.getStringValue ("lang");

			// Callbar always enabled
			GlinkIViewController.callbarAlwaysOn =
				profile.getBoolValue ("kbbtn");

			// The retry setting is taken from the "PrinterClass" value.
			GlinkControl.parseRetryConfig (
				profile.getStringValue ("PrinterClass"));

			// Logging enabled
			GlinkIViewController.logLevel =
				profile.getIntValue ("loglevel");
		}
	}
}
