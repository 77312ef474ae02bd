/*
 * Runs the screen where the user defines a new session and, on save, builds and stores a
 * Configuration profile from the choices. OnCreate takes the shared GlinkControl from the
 * application context, fills the option list through initDialogLists and then preselects values
 * through adjustOptions. Which rows appear and which save steps run depend on
 * glinkControl.edition. A row tap stores its index in selectedOption, which the dialog callbacks
 * later use to find their target cell. saveChanges checks the name, writes every cell's choice
 * into the new profile, saves it and finishes with Result.Ok.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Text;
using Android.Widget;
using Android.Views;
using Android.Views.InputMethods;

using Glink.Internal;
using no.gallavo.glink;
using no.gallavo.glinkui;
using no.gallavo.glink.config;
using Screen = no.gallavo.glink.config.Screen;

namespace GlinkI
{
	[Activity (Label = "New")]
	public class NewSession : Activity
	{
		/// <summary>
		/// Set from the application context in OnCreate; it is the only source of glinkControl.
		/// </summary>
		private SharedObjects	soi;                  // This object is "global" for the Application session
		private ListView 		optionTable;
		/// <summary>
		/// Its edition value (1, 2, 3 and 99 are tested) decides which rows are listed and which
		/// save steps run.
		/// </summary>
		private GlinkControl	glinkControl;
		
		private const int		MENUNEW  = 1;
		/// <summary>
		/// Passed to menu.Add and matched again in OnOptionsItemSelected.
		/// </summary>
		private const int		MENUSAVE = 2;		
		private const int		MENUHELP = 99;
		
		/// <summary>
		/// Every cell is kept in a field even when it is not added to the visible list. Save and
		/// consistency code reads the selections from these fields directly, so hidden cells still
		/// give their default index.
		/// </summary>
		private OptionCell oname;
		private OptionCell ohost;
		private OptionCell oemulation;
		private OptionCell ocommunication;
		private OptionCell oscreen;
		private OptionCell oresolution;
		private OptionCell okeyboard;
		private OptionCell olanguage;
		private OptionCell ocharset;
		private OptionCell ofontsize;
		
		private AlertDialog alert = null;
		/// <summary>
		/// Backs the ListView adapter, so an index in this list equals a row position and
		/// selectedOption indexes into it.
		/// </summary>
		List<OptionCell> option = new List<OptionCell> ();
		/// <summary>
		/// -1 means no row is being edited. HandleItemClick sets it and the text dialog resets it
		/// after saving.
		/// </summary>
		private int selectedOption = -1;

		/// <summary>
		/// Fallback search terms for selectOption. Each entry is trimmed before it is tested
		/// against the value, but it is searched for untrimmed.
		/// </summary>
		private string[] resolutions = {StringTable.GetString2(5857), StringTable.GetString2(1287), StringTable.GetString2(1296), 
			StringTable.GetString2(7436), StringTable.GetString2(7445), StringTable.GetString2(7312), StringTable.GetString2(7454), 
			StringTable.GetString2(7463), StringTable.GetString2(7270), StringTable.GetString2(7472), StringTable.GetString2(7481), 
			StringTable.GetString2(7490)};
		
		public NewSession ()
		{ 
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
            // Pans the window instead of resizing it, so the focused input field stays visible
            // above the soft keyboard.
            this.Window.SetSoftInputMode(SoftInput.AdjustPan);

			soi = (SharedObjects)ApplicationContext;
			
			glinkControl 		= soi.currentControl;
			
			SetContentView(Resource.Layout.opt_table);
			
			// these flags will resolve our focus issues: 
			//         http://stackoverflow.com/questions/15497682/why-setitemsclickable-for-listview-does-not-work-when-there-are-focusable-elemen/15508211#15508211
			
			optionTable = FindViewById<ListView> (Resource.Id.optionTable);
			optionTable.ItemsCanFocus = false;
			optionTable.DescendantFocusability = DescendantFocusability.AfterDescendants;
			optionTable.Focusable = false;
			
			optionTable.ChoiceMode = ChoiceMode.Single;
			
			optionTable.Adapter = new OptionTableAdapter (this, option);
			optionTable.ItemClick += HandleItemClick;
			
			// initDialogLists must run before adjustOptions, because adjustOptions writes the
			// selected index into cells that initDialogLists creates.
			initDialogLists ();
			adjustOptions ();
			
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.Title 	= Texts.getText (5016);
		}
		
		/// <summary>
		/// Picks a table string by edition (2, 3, or any other value), selects the emulation entry
		/// that matches it, and then moves the dependent selections to match that value.
		/// </summary>
		private void adjustOptions () {
			String sAdj = null;
			if (glinkControl.edition == 2) {
				sAdj = StringTable.GetString2(5827);
			} else if (glinkControl.edition == 3) {
				sAdj = StringTable.GetString2(5842);
			} else {
				sAdj = StringTable.GetString2(5857);
			}
			
			// Select the matching emulation and the profiles that go with it
			selectOption (sAdj, oemulation);
			adjustProfiles (sAdj);
		}
		
		private void initDialogLists () {
			
			// Create all the option objects
			
			oname= new OptionCell (string.Empty, Texts.getText (5072), string.Empty);
			ohost= new OptionCell (string.Empty, Texts.getText (5073), string.Empty);
			// Radio cells start at index 0. The charset cell is the exception: codeConv preselects
			// its first entry whose text starts with "500", or index 0 if none does.
			oemulation = new OptionCell (StringTable.GetString2(5862), Texts.getText (4609), getHosts (1), 0);
			ocommunication = new OptionCell (StringTable.GetString2(5887), Texts.getText (4610), getFileList (0), 0);
			oscreen = new OptionCell (StringTable.GetString2(5914), StringTable.GetString2(5945), getHosts (3), 0);
			oresolution = new OptionCell (StringTable.GetString2(5958), StringTable.GetString2(5991), getHosts (5), 0);
			okeyboard = new OptionCell (StringTable.GetString2(6006), StringTable.GetString2(6041), getHosts (2), 0);
			ArrayList opt = getOptions ();
			ocharset = new OptionCell (StringTable.GetString2(6058), StringTable.GetString2(6075), opt, codeConv (500, opt));
			olanguage = new OptionCell (StringTable.GetString2(6094), StringTable.GetString2(6119), getLanguages (), 0);
			ofontsize= new OptionCell (StringTable.GetString2(6146), StringTable.GetString2(6161), yesNo (), 0);

			// Edition 99 lists emulation and communication in a section of their own at the top.
			if (glinkControl.edition == 99) {
				option.Add (new OptionCell (Texts.getText(5071), true));
				option.Add (oemulation);
				option.Add (ocommunication);
			}
			
			// Rows shared by all editions come first. Edition 3 adds charset, language and font
			// size, edition 2 adds only font size, and edition 1 adds communication.
			option.Add(new OptionCell(Texts.getText(5070), true));
			option.Add (oname);
			option.Add (new OptionCell(string.Empty, true));
			option.Add (ohost);
			if (glinkControl.edition == 3) {
				option.Add (ocharset);
				option.Add (olanguage);
				option.Add (ofontsize);
			} else if (glinkControl.edition == 2) {
				option.Add (ofontsize);
			} else if (glinkControl.edition == 1) {
				option.Add (ocommunication);
			}
		}

		/// <summary>
		/// Only the keyboard action saves the text. Done and ImeNull are accepted, and ImeNull
		/// covers an Enter key that reports no specific action. Resetting selectedOption makes a
		/// second action do nothing.
		/// </summary>
		private void HandleOnCloseAlert (object sender, TextView.EditorActionEventArgs e)
		{
			// Check if this was the Done button
			if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.ImeNull) {
				// Save value and update display
				if (selectedOption >= 0) {
					option[selectedOption].paramText 	= ((EditText)sender).Text;
					selectedOption = -1;
					((OptionTableAdapter)optionTable.Adapter).NotifyDataSetChanged ();
					// and then close
					alert.Dismiss ();
				}
			}
		}
		/// <summary>
		/// Left empty: a builder button dismisses its dialog by itself, so this button closes the
		/// dialog without storing what was typed.
		/// </summary>
		private void HandleOnneutralAlert2 (object sender, DialogClickEventArgs e)
		{
		} 

		/// <summary>
		/// Tapping an entry stores it and closes the dialog at once. Follow-up work runs only if
		/// the index changed: for example, moving from 0 to 2 in a cell whose name contains the
		/// tested string calls adjustProfiles with paramList[2]. Re-picking the same entry does
		/// nothing further.
		/// </summary>
		private void HandleOnneutralFinalAlert (object sender, DialogClickEventArgs e)
		{
			int orgSelected = option[selectedOption].paramSelected;	
			option[selectedOption].paramSelected = e.Which;

			if (option[selectedOption].paramName.IndexOf(StringTable.GetString2(6194)) >= 0) {
				if (e.Which != orgSelected) {
					adjustProfiles (option[selectedOption].paramList[e.Which]);
				}
			} else if (option[selectedOption].paramName.StartsWith(StringTable.GetString2(6203)) && e.Which != orgSelected) {
				SelectCharacterSet ();
			}
			((AlertDialog)sender).Dismiss ();
			((OptionTableAdapter)optionTable.Adapter).NotifyDataSetChanged ();
			
		}
		
		/// <summary>
		/// Shows an input dialog prefilled with the current text. The created dialog is kept in
		/// alert so HandleOnCloseAlert can dismiss it.
		/// </summary>
		private void setHost(string header, string val) {
			// Declare variables to be used in method
			EditText inputTM;
	
			// set the display message, and add components to dialog
			var builder 						= new AlertDialog.Builder(this);
			AlertDialog.Builder messageText 	= builder.SetMessage(header);
			
			// Setup text input box
			inputTM								= new EditText(this);
			inputTM.ImeOptions 					= ImeAction.Done;
			inputTM.EditorAction 				+= HandleOnCloseAlert;
			
			inputTM.InputType 					= InputTypes.TextFlagNoSuggestions;
			inputTM.Text 						= val;
			AlertDialog.Builder messageText2 	= builder.SetView(inputTM);

			AlertDialog.Builder ok 				= builder.SetNeutralButton (Texts.getText(5062), HandleOnneutralAlert2);
			
			// show it on
			alert 								= builder.Show ();
		}

		/// <summary>
		/// The dialog opens with the cell's current paramSelected checked, so reopening it shows
		/// the last choice.
		/// </summary>
		private void showFinalDlg (OptionCell op) {
			var builder 						= new AlertDialog.Builder(this);
			AlertDialog.Builder title 			= builder.SetTitle(op.paramHdr);
			AlertDialog.Builder single 			= builder.SetSingleChoiceItems(op.paramList, op.paramSelected, HandleOnneutralFinalAlert);
			builder.SetNeutralButton(Texts.getText(5062), HandleOnneutralAlert2);
			AlertDialog dialog 					= builder.Show ();
		}

		/// <summary>
		/// selectedOption is stored before any dialog opens so that the callbacks know which row
		/// they edit. Switch rows toggle in place without a dialog, and rows of any other type only
		/// update selectedOption.
		/// </summary>
		void HandleItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			selectedOption = e.Position;
			if (option[e.Position].cellType == OptionCell.CellType.Text) {
				setHost(option[selectedOption].paramHdr, option[selectedOption].paramText);
			} else if (option[e.Position].cellType == OptionCell.CellType.Switch) {
				option[selectedOption].paramChecked = !option[selectedOption].paramChecked;
				((OptionTableAdapter)optionTable.Adapter).NotifyDataSetChanged ();
			} else if (option[e.Position].cellType == OptionCell.CellType.Radio){
				showFinalDlg (option[e.Position]);
			}
		}
		
		/// <summary>
		/// Only the save and help items are added.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu) {
			addMenuItem(menu, MENUSAVE,  Texts.getText(5064),   ShowAsAction.Always, 				0, true); 
			addMenuItem(menu, MENUHELP,  Texts.getText(5014),   ShowAsAction.WithText,    Resource.Drawable.help, 	true); 
			
	    	return true;
		}
		
		/// <summary>
		/// A resId of 0 means no icon. When showIcon is false the whole item is hidden, not only
		/// its icon.
		/// </summary>
		private void addMenuItem (IMenu menu, int Id, string menuText, ShowAsAction order, int resId, bool showIcon) {
			IMenuItem mitem 	= menu.Add (0, Id, 0, menuText);
			mitem.SetShowAsAction (order);
			if (resId > 0 ) {
				mitem.SetIcon(resId);
			}
			if (!showIcon) {
				mitem.SetVisible(showIcon);
			}
		}
		/// <summary>
		/// Returns true for every id, including unknown ones, so the selection always counts as
		/// handled.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item) {
			switch (item.ItemId)
			{
			case MENUSAVE:
				saveChanges ();
				break;
			case Android.Resource.Id.Home: // Standard BACK button on title bar
				this.Finish();	// Standing back, no UI
				break;
			case MENUHELP:
				Intent n = new Intent (this, typeof (WebHelp));
				n.PutExtra (StringTable.GetString2(312), StringTable.GetString2(6220));
				this.StartActivity (n);
				break;
			default:		// Do nothing, just leave
				break;
			}
			return (true);
		}
		
		// Consistency Checks
		
		internal void SelectCharacterSet () {
			String val						= ocharset.paramList[ocharset.paramSelected];
			if (Emulation.ibmDoubleByteCharset(Emulation.codePageInt(val))) {
				selectContaining (StringTable.GetString2(6267), olanguage);
			} else {
				val = olanguage.paramList[olanguage.paramSelected];
				if (val.StartsWith(StringTable.GetString2(6284))) {
				    selectContaining (StringTable.GetString2(6293), olanguage);
				}
			}
		}
		
		/// <summary>
		/// Selects the first entry containing val (case-sensitive). Scanning stops at the first
		/// null entry, and when nothing matches, or val is null, index 0 is selected.
		/// </summary>
		private void selectContaining (string val, OptionCell cel) {
			string strVal;
			for (int ix = 0; ix < cel.paramList.Count() && val != null; ix++) {
				strVal = cel.paramList[ix];
				if (strVal == null) {
					break;
				}
				if (strVal.IndexOf (val) >= 0 ) {
					cel.paramSelected 	= ix;
					return;
				}
			}
			cel.paramSelected 	= 0; // Default			
		}

		// This procedure is called when Cancel Button is Pressed
		private void showCanceltoast  (string header, string message) {
			Toast.MakeText(this, message, ToastLength.Short).Show ();
		}
		
		/// <summary>
		/// Steps run in this order: the name must be non-empty, must differ from the current
		/// configuration's name and from every existing session name, and only then is the profile
		/// built, filled and saved. Each failure shows a toast and leaves the screen open.
		/// </summary>
		private void saveChanges () {
			string t = oname.paramText;
			if (t == null || t.Length == 0) {
				showCanceltoast (string.Empty, Texts.getText (5082));
				return;
			}

			if (glinkControl.glmain.config != null) {
				if (t.Equals (glinkControl.glmain.config.getName())) {
					showCanceltoast (t, Texts.getText (5083));
					return;
				}
			}
			int ix;
			for (ix=0; ix < glinkControl.glmain.dlgBase.glinkSessions.Count; ix++) {
				if (t.Equals (glinkControl.glmain.dlgBase.glinkSessions[ix])) {
					showCanceltoast (t, Texts.getText (5083));
					return;
				}
			}

			// A missing host address is stored as an empty string rather than null.
			string hostAddress 	= ohost.paramText;
			if (hostAddress == null || hostAddress.Length == 0) {
				hostAddress 	= string.Empty;
			}
			
			Configuration p = ((Configuration)Profile.createProfile(t, 6));
			
			// Access values are written first, and the host, emulation and screen writes below go
			// through properties used after loadProfiles.
			connOptionEventHandler (p);
			
			p.loadProfiles (glinkControl.glmain);
			
			setCom (p.HostProfile, hostAddress);
			
			// Edition 3 writes charset and language, and other editions write the host type. Only
			// editions 2 and 3 write font settings.
			if (glinkControl.edition == 3) {
				setTouch (p);
			} else {
				setHostType (p);
			}
			
			if (glinkControl.edition == 3 || glinkControl.edition == 2) {
				setFont (p);
			}
			
			updScreenConfCategory (p.screen);
			
			// The profile is flagged before saveChangesMaybe runs. The Ok result lets the calling
			// activity react to a saved session.
			p.clientCreatedConfig = true;
			p.saveChangesMaybe (glinkControl.glmain);
			this.SetResult (Result.Ok);
			Finish ();
		}
		
		private void updScreenConfCategory (Screen screen) {
			// Writes the screen category only when the iPad flag is set.
			if (GlinkIViewController.iPad) {
				screen.setValue (StringTable.GetString2(6306), StringTable.GetString2(6337));
			}
		}
		
		private void setCom (Host host, string address) {
			host.setValue	(StringTable.GetString2(6342), address); 
		}

		/// <summary>
		/// Stores a fixed prefix followed by the chosen entry under key. A null entry writes
		/// nothing, so the key keeps whatever value the profile already has.
		/// </summary>
		private void setAccess (Configuration p, string item, string key) {
			if (item != null) {
				p.setValue (key, StringTable.GetString2(2018) + item);
			} 
		}
		
		private void setTouch (Configuration p) {
			// The code page is parsed from the charset entry's text, while the language is stored
			// as its list index, not its text.
			int char_code_page        = Emulation.codePageInt (ocharset.paramList[ocharset.paramSelected]);
			p.EmulationProfile.setValue (StringTable.GetString2(6371), char_code_page);
			p.HostProfile.setValue (StringTable.GetString2(6402), olanguage.paramSelected);
			if (Emulation.ibmDoubleByteCharset(char_code_page)) {
				p.screen.setValue (StringTable.GetString2(6435), 2);
			}
		}

		private void setFont (Configuration p) {
			// Font values are written only when the first yes/no entry (index 0) is chosen; any
			// other choice leaves the screen settings as they were.
			if (ofontsize.paramSelected == 0) {
				p.screen.setValue(StringTable.GetString2(6470), 0);
				p.screen.setValue(StringTable.GetString2(6507), 3);
				p.screen.setValue(StringTable.GetString2(6538), 7);
				p.screen.setValue(StringTable.GetString2(6569), StringTable.GetString2(6616));
				p.screen.setValue(StringTable.GetString2(6631), StringTable.GetString2(6676));
				p.screen.setValue(StringTable.GetString2(6691), StringTable.GetString2(6742));
				p.screen.setValue(StringTable.GetString2(6757), StringTable.GetString2(6810));
				p.screen.setValue(StringTable.GetString2(6825), StringTable.GetString2(6874));
				p.screen.setValue(StringTable.GetString2(6889), StringTable.GetString2(6936));
				p.screen.setValue(StringTable.GetString2(6951), StringTable.GetString2(7000));
			}
		}
		
		private void setHostType (Configuration p) {
			// Runs only if the lower-cased communication choice contains one string. The emulation
			// entry is then mapped by substring, with the first match winning. With no match the
			// host type stays unset.
			string sel = ocommunication.paramList[ocommunication.paramSelected].ToLower();
			if (sel.IndexOf(StringTable.GetString2(7015)) < 0) {
				return;
			}
			sel = oemulation.paramList[oemulation.paramSelected].ToLower();
			if (sel.IndexOf(StringTable.GetString2(7026)) >= 0 ) {
				sel = StringTable.GetString2(7041);
			} else if (sel.IndexOf(StringTable.GetString2(7056)) >= 0 ) {
				sel = StringTable.GetString2(7071);
			} else if (sel.IndexOf (StringTable.GetString2(7086)) >= 0 ) {
				sel = StringTable.GetString2(7101);
			} else {
				return;
			}
			p.HostProfile.setValue (StringTable.GetString2(7116), sel);
		}

		/// <summary>
		/// Writes the chosen entry of each of the five radio cells as an access value under its own
		/// key.
		/// </summary>
		private void connOptionEventHandler (Configuration cop) {
			setAccess (cop, oemulation.paramList[oemulation.paramSelected], StringTable.GetString2(7139));
			setAccess (cop, ocommunication.paramList[ocommunication.paramSelected], StringTable.GetString2(7160));
			setAccess (cop, oscreen.paramList[oscreen.paramSelected], StringTable.GetString2(7183));
			setAccess (cop, oresolution.paramList[oresolution.paramSelected], StringTable.GetString2(7210));
			setAccess (cop, okeyboard.paramList[okeyboard.paramSelected], StringTable.GetString2(7239));
		}
		
		/// <summary>
		/// The value is upper-cased to match selectOption, which upper-cases list entries.
		/// Communication is matched against the codeConv2 mapping, and the other three cells are
		/// matched against the value itself.
		/// </summary>
		private void adjustProfiles (string val) {
			if (val == null) {
				return;
			}
			string sval = val.ToUpper ();
			selectOption (codeConv2 (sval), ocommunication);
			selectOption (sval, oscreen);
			selectOption (sval, oresolution);
			selectOption (sval, okeyboard);
		}
		
		/// <summary>
		/// Maps by the first matching substring, and two of the tested substrings map to the same
		/// result. Input matching none of them is returned unchanged.
		/// </summary>
		private string codeConv2 (String s) {
			if (s.IndexOf (StringTable.GetString2(7270)) >= 0 ) {  
				return (StringTable.GetString2(7279));
			} else if (s.IndexOf (StringTable.GetString2(7294)) >= 0 ) {
				return (StringTable.GetString2(7301));
			} else if (s.IndexOf (StringTable.GetString2(7312)) >= 0 ) {
				return (StringTable.GetString2(7279));
			} else if (s.IndexOf (StringTable.GetString2(7321)) >= 0 ) {
				return (StringTable.GetString2(7328));
			}
			return (s);
		}
		
		/// <summary>
		/// Pass 0 searches for val in each upper-cased entry with a suffix appended, and the first
		/// hit is selected. After a pass with no hit, the next pass searches for resolutions[rx]
		/// only if val contains its trimmed form; otherwise sel becomes null and later passes are
		/// skipped. For example, if val contains resolutions[0].Trim(), pass 1 searches for
		/// resolutions[0]. If every pass fails, index 0 is selected.
		/// </summary>
		private void selectOption (string val, OptionCell cel) {
			string sel = val;
			string strVal;
			for (int rx = 0; rx < resolutions.Count(); rx++) {
				for (int ix = 0; ix < cel.paramList.Count() && sel != null; ix++) {
					strVal = cel.paramList[ix];
					if (strVal == null) {
						break;
					}
					strVal = strVal.ToUpper () + StringTable.GetString2(7339);
					if (strVal.IndexOf (sel) >= 0 ) {
						cel.paramSelected 	= ix;
						return;
					}
				}
				if (val.IndexOf (resolutions[rx].Trim ()) >= 0) {
					sel = resolutions[rx];
				} else {
					sel = null;
				}
			}
			cel.paramSelected 	= 0; // Default
		}
		
		/// <summary>
		/// Edition 1 offers two fixed entries; all other editions use the configured profile list.
		/// </summary>
		private ArrayList getFileList (int typ) {	
			if (glinkControl.edition != 1) {
				return (getHosts (typ));
			} else {
				ArrayList mainUIOptions = new ArrayList ();
				mainUIOptions.Add (StringTable.GetString2(7342));
				mainUIOptions.Add (StringTable.GetString2(7355));
				return (mainUIOptions);
			}
		}
		
		/// <summary>
		/// Asks the server's configuration handler for profiles of type typ, passing true for both
		/// flags.
		/// </summary>
		private ArrayList getHosts (int typ) {
			return (glinkControl.glmain.server.configHandler.profileList (typ, true, true));
		}
		
		/// <summary>
		/// Both lists come from option files named by table strings, read with the flag set to
		/// false.
		/// </summary>
		private ArrayList getLanguages () {
			return (OptionFile.getOptions (StringTable.GetString2(7362), false));
		}
		
		private ArrayList getOptions () {
			return (OptionFile.getOptions (StringTable.GetString2(7389), false));
		}
		
		private ArrayList yesNo () {
			ArrayList ret	= new ArrayList ();
			ret.Add (StringTable.GetString2(7414));
			ret.Add (StringTable.GetString2(7425));
			return (ret);
		}
		
		/// <summary>
		/// Builds the decimal text of s and returns the index of the first entry that starts with
		/// it. For example, s = 500 gives "500", and an entry "500..." at index 3 returns 3. With
		/// no such entry, index 0 is returned.
		/// </summary>
		private int codeConv (int s, ArrayList avail) {
			string key = string.Empty + s;
			for (int ix=0; ix < avail.Count; ix++) {
				if (((string)avail[ix]).StartsWith(key)) {
					return (ix);
				}
			}
			return 0;
		}
	}

}
