/*
 * Runs the screen for mapping terminal text attributes to colours, built from the profile held in
 * the shared application object. OnCreate fills three option cells, loads 24 mapping slots from
 * the profile and builds the row list that the adapter paints. Attribute rows open a colour picker
 * whose result writes one slot of Mappings; the preset choice reloads every slot from the profile,
 * dropping edits. Mappings is compared with the profile's sgrMappings to tell whether the user
 * edited anything, and that decides what is saved. Leaving through Back or Home writes the
 * options, plus an encoded mapping string when edited, and saves the profile.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using Android.Runtime;
using Glink.Internal;
using Android.Preferences;

using no.gallavo.glinkui;
using no.gallavo.glink;
using no.gallavo.glink.ext;
using static no.gallavo.glink.Texts;

namespace GlinkI
{
	[Activity(Label = "VT attribute mapping")]
	public class ScreenSgr : Activity
	{
		SharedObjects shObjs;
		ListView mainListView;
		GlinkControl glconmb;
		no.gallavo.glink.config.Screen scrprf;

		const int sgrD = 1;
		const int sgrCurrChg = 2;
		internal List<ScreenListEntry> Items = new List<ScreenListEntry>();   //source list
		/// <summary>
		/// Working copy of the 24 attribute-to-colour values, indexed by
		/// ScreenListEntry.MappedIndex.
		/// </summary>
		internal int[] Mappings = new int [24];
		internal OptionCell[] Options = new OptionCell[3];
		/// <summary>
		/// Preset names shown in the choice dialog; a position in this list is what
		/// Options[0].paramSelected holds.
		/// </summary>
		internal System.Collections.ArrayList ChoiceLabels = new System.Collections.ArrayList();
		private bool dkuEmulation;

		public ScreenSgr()
		{
		}

		protected override void OnCreate(Bundle bundle)
		{

			base.OnCreate(bundle);

			Window.SetSoftInputMode(SoftInput.AdjustPan);

			shObjs = (SharedObjects)ApplicationContext;          //provides access to profile and program data etc
			glconmb = shObjs.currentControl;

			scrprf = (no.gallavo.glink.config.Screen) shObjs.firstObject;

			// The colour table is copied from the profile only once and then kept in the shared
			// object.
			if (shObjs.colors == null)
			{
				shObjs.colors = new no.gallavo.glink.ext.Color[scrprf.colourMap.Length];
				for (int i = 0; i < shObjs.colors.Length; i++)
				{
					shObjs.colors[i] = scrprf.colourMap[i];
				}
			}

			SetContentView(Resource.Layout.mylist1);
			mainListView = FindViewById<ListView>(Resource.Id.listView1);
				
			mainListView.ItemsCanFocus = false;  // This is important! This tells the listview not to focus on the row, rather pass the event on to the row items

			mainListView.DescendantFocusability = DescendantFocusability.AfterDescendants; // and this is for the heading - what gets focus
			mainListView.Focusable = false;

			mainListView.ChoiceMode = ChoiceMode.Single;

			mainListView.ItemClick += onListItemClick;

			dkuEmulation = Intent.GetBooleanExtra(StringTable.GetString2(1407), false);

			// Order matters: initScrMaps reads Options[0].paramSelected and initLines reads the
			// option headers, so both need initSGRParams first.
			initSGRParams();
			initScrMaps();
			initLines();

			//list params
			mainListView.Adapter = new ScreenColorAdapter(this, Items, Mappings, shObjs.colors);

			ActionBar.Title = Intent.GetStringExtra(StringTable.GetString2(1357));
			ActionBar.Subtitle = Intent.GetStringExtra(StringTable.GetString2(8833));
			ActionBar.SetDisplayHomeAsUpEnabled(true);

		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
		{
			if (resultCode == Result.Ok)
			{
				// Both extras come back from the picker: the slot edited and its new value; -1
				// means one is missing.
				int i = intent.GetIntExtra(StringTable.GetString2(10151), -1);
				int j = intent.GetIntExtra(StringTable.GetString2(10164), -1);
				if (i == -1 || j == -1) return;
				Mappings[i] = j;
				// An edited table gets its own preset entry. The label is added only while the
				// list has four or fewer items, so after one addition the count is five and later
				// results don't add another; index 4 then selects it.
				if(mappingsChanged())
				{
					if (ChoiceLabels.Count <= 4)
					{
						ChoiceLabels.Add(Texts.getText(4555));
						Options[0].paramList = new string[ChoiceLabels.Count];
						for (int n = 0; n < ChoiceLabels.Count; n++)
							Options[0].paramList[n] = (string)ChoiceLabels[n];
					}
					Options[0].paramSelected = 4;
				}
				((BaseAdapter)this.mainListView.Adapter).NotifyDataSetChanged();
			}
		}
		/// <summary>
		/// Rebuilds the profile map for the selected preset and a string chosen by dkuEmulation,
		/// then overwrites Mappings with the result.
		/// </summary>
		private void initScrMaps()
		{

			int i = Options[0].paramSelected;

			String str;
			if (dkuEmulation)
				str = StringTable.GetString2(7294);
			else
				str = StringTable.GetString2(5857);
			scrprf.initMap(i, str);
			scrprf.produceMap();
			initSgrListMappings();
		}

		private void initSGRParams()
		{
			// Four preset labels always; a fifth only when the profile already has a user map.
			for (int i = 0; i < 5; i++)
			{
				if (i == 4 && scrprf.sgrUserMap == null) break;
				int j = ChoiceLabels.Add(Texts.getText(4551 + i));
			}
			Options[0] = new OptionCell(StringTable.GetString2(10181), getText(4561), ChoiceLabels, scrprf.sgrColor);
			Options[1] = new OptionCell(StringTable.GetString2(10212), getText(4562), scrprf.sgrUseUnderline);
			Options[2] = new OptionCell(StringTable.GetString2(10257), getText(4563), scrprf.sgrUseBlink);
		}

		private void initSgrListMappings()
		{
			for (int i = 0; i < 24; i++)
				Mappings[i] = scrprf.sgrMappings[i];
		}

		private bool mappingsChanged()
		{
			for (int j = 0; j < 24; j++)
			{
				if (Mappings[j] != scrprf.sgrMappings[j])
					return true;
			}
			return false;
		}

		/// <summary>
		/// Rows: a header, the three options (first a choice, then two toggles), then six
		/// header-plus-four groups. j numbers the attribute rows 0 to 23 across the groups, so the
		/// last three groups get indices 12 and up and are high intensity.
		/// </summary>
		void initLines()
		{
			Items.Add(new ScreenListEntry(getText(5085)));
			bool flag = false;
			for (int i = 0; i < 3; i++)
			{
				Items.Add(new ScreenListEntry(i, Options[i].paramHdr, flag));
				flag = true;
			}
			int j = 0;

			Items.Add(new ScreenListEntry(getText(4577) + StringTable.GetString2(1429) + getText(4568)));
			for (int l = 0; l < 4; l++)
				Items.Add(new ScreenListEntry(j++, l));

			Items.Add(new ScreenListEntry(getText(4572)));
			for (int i1 = 0; i1 < 4; i1++)
				Items.Add(new ScreenListEntry(j++, i1));
			if (!dkuEmulation)
			{
				Items.Add(new ScreenListEntry(getText(4573)));
				for (int j1 = 0; j1 < 4; j1++)
					Items.Add(new ScreenListEntry(j++, j1));

			}
			else
				j += 4;
			Items.Add(new ScreenListEntry(getText(4568) + StringTable.GetString2(7339) + getText(4574)));
			for (int k1 = 0; k1 < 4; k1++)
				Items.Add(new ScreenListEntry(j++, k1));

			Items.Add(new ScreenListEntry(getText(4572) + StringTable.GetString2(7339) + getText(4574)));
			for (int l1 = 0; l1 < 4; l1++)
				Items.Add(new ScreenListEntry(j++, l1));

			if (!dkuEmulation)
			{
				Items.Add(new ScreenListEntry(getText(4573) + StringTable.GetString2(7339) + getText(4574)));
				for (int i2 = 0; i2 < 4; i2++)
					Items.Add(new ScreenListEntry(j++, i2));

			}
		}

		private void myCancelClickConfirm(object sender, Android.Content.DialogClickEventArgs e)
		{
		}

		private void myOKClick(object sender, Android.Content.DialogClickEventArgs e)
		{

			// e.Which is the clicked position in paramList; reloading the maps replaces any
			// unsaved edits with that preset.
			Options[0].paramSelected = e.Which;
			initScrMaps();
			((Android.App.Dialog)sender).Dismiss();
			((BaseAdapter)this.mainListView.Adapter).NotifyDataSetChanged();
		}

		private void setSGRTableEntry(ScreenListEntry m)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
			builder.SetTitle(m.Text);
			builder.SetNeutralButton(getText(5062), myCancelClickConfirm);
			builder.Show();
		}

		private void setSGRCurrMode()
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
			builder.SetTitle(Options[0].paramHdr);
			builder.SetSingleChoiceItems(Options[0].paramList, Options[0].paramSelected, myOKClick);
			builder.SetNeutralButton(getText(5062), myCancelClickConfirm);
			builder.Show();
		}

		private void onListItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Opens the colour picker with the row's slot and that slot's current value;
			// OnActivityResult reads back the same two keys.
			if (Items[e.Position].Kind == ScreenListEntry.ListItemKind.Navigate)
			{
				Android.Content.Intent intent = new Android.Content.Intent(this, typeof(ScreenColors2));
				intent.PutExtra(StringTable.GetString2(1357), Items[e.Position].Text);
				intent.PutExtra(StringTable.GetString2(8833), Texts.getText(4138));

				int j = Items[e.Position].MappedIndex;
				intent.PutExtra(StringTable.GetString2(10151), j);
				intent.PutExtra(StringTable.GetString2(10164), Mappings[j]);
				StartActivityForResult(intent, 0);
			}
			else if (Items[e.Position].Kind == ScreenListEntry.ListItemKind.Choice)
			{
				setSGRCurrMode();
			}
			else if (Items[e.Position].Kind == ScreenListEntry.ListItemKind.Toggle)
			{
				// Toggle rows were created with Index 1 and 2, so this flips Options[1] or
				// Options[2].
				int j = Items[e.Position].Index;

				Options[j].paramChecked = !Options[j].paramChecked;
				// The map is re-derived only when there are no edits, so unsaved slot changes
				// aren't overwritten.
				if (!mappingsChanged())
					initScrMaps();
				((BaseAdapter)this.mainListView.Adapter).NotifyDataSetChanged();
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}
		
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					storePreferences();
					Finish();
					break;
			}
			return true;
		}
		
		/// <summary>
		/// Encodes one packed attribute as a character: flag true describes the low four bits,
		/// false bits 4 to 6, each compared with the screen's own colours. Example: i = 0x2C and
		/// scrColor = 0x07 give 'R' for true and 'g' for false.
		/// </summary>
		private char doEgmsColorChar(int i, bool flag)
		{
			int j = i & 15;
			int k = scrprf.scrColor & 15;
			int l = i >> 4 & 7;
			int i1 = scrprf.scrColor >> 4 & 7;
			if (flag)
			{
				// '+' when the value matches the screen's foreground; '#' when foreground and
				// background are swapped.
				if (j == k)
					return '+';
				if (j == i1 && l == k)
					return '#';
				switch (j)
				{
					default:
						return '+';
					case 0:
						return '0';
					case 1:
						return '1';
					case 2:
						return '2';
					case 3:
						return '3';
					case 4:
						return '4';
					case 5:
						return '5';
					case 6:
						return '6';
					case 7:
						return '7';
					case 8:
						return 'B'; // bright
					case 9:
						return 'U';
					case 10:
						return 'G';
					case 11:
						return 'C';
					case 12:
						return 'R';
					case 13:
						return 'M';
					case 14:
						return 'Y'; // bright yellow
					case 15:
						return (l != 0 ? 'W' : '#');
				}
			}
			if (l == i1)
				return '-';
			if (l == k)
				return '=';
			switch (l)
			{
				default:
					return '-';
				case 0:
					return 'b';
				case 1:
					return 'u';
				case 2:
					return 'g';
				case 3:
					return 'c';
				case 4:
					return 'r'; // red
				case 5:
					return 'm'; // magenta
				case 6:
					return 'y'; // dull yellow
				case 7:
					return 'w'; // white
			}
		}

		/// <summary>
		/// Two characters per slot, so the result is always 48 characters.
		/// </summary>
		private string doEgmsEgmStr()
		{
			string s = string.Empty;
			for (int i = 0; i < 24; i++)
			{
				s += doEgmsColorChar(Mappings[i], true);
				s += doEgmsColorChar(Mappings[i], false);
			}
			return s;
		}

		private void storePreferences()
		{
			string s;
			int i = Options[0].paramSelected;
			// Edited mappings are stored as the encoded string and the preset is forced to 4, the
			// user-map position.
			if (mappingsChanged())
			{
				s = StringTable.GetString2(10294);
				scrprf.removeValue(s);
				scrprf.setValue(s, (object)doEgmsEgmStr());
				i = 4;
			}
			// Each key is removed before being set again.
			s = StringTable.GetString2(10329);
			scrprf.removeValue(s);
			scrprf.setValue(s, i);

			s = StringTable.GetString2(10212);
			scrprf.removeValue(s);
			scrprf.setValue(s, Options[1].paramChecked);

			s = StringTable.GetString2(10257);
			scrprf.removeValue(s);
			scrprf.setValue(s, Options[2].paramChecked);
			scrprf.Changed(true);
			//save it
			scrprf.saveProfile(glconmb.glmain);

			// The profile is applied to the running session only when one has a screen.
			if (glconmb.glmain.screen != null)
			{
				scrprf.setup(glconmb.glmain);
			}
		}

		private void showToast(string title, string message)
		{
			Toast.MakeText(this, message, ToastLength.Short).Show();
		}

		/// <summary>
		/// Back saves like Home before closing.
		/// </summary>
		public override void OnBackPressed()
		{
			storePreferences();
			Finish();
		}
	}

}
