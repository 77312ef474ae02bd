/*
 * Models the rows of an options screen and reads option values from text files. Each OptionCell
 * constructor picks a CellType and a layout id from its arguments. List, text, switch and link
 * cells then run classSetup, which in lite mode disables some parameters by name. getParam joins
 * the name with the chosen list entry or the text. OptionFile.getOptions returns the usable lines
 * of a values file as an ArrayList.
 */
using no.gallavo.glink;
using no.gallavo.glink.utils;
using System;
using System.Collections;
using System.IO;

namespace GlinkI
{

	public class OptionCell
    {


		public enum CellType
        {
			/// <summary>
			/// Selection and Radio have the same value as List, so they compare equal to it.
			/// </summary>
			List, Text, Switch, Hdr, Footer, Link, Info, Selection = List, Radio = List
		};




		/// <summary>
		/// Stays -1 only until a constructor assigns a layout id, and every constructor shown sets
		/// one.
		/// </summary>
		public int viewId = -1;
		public CellType cellType = CellType.Hdr;

		public string paramName;
		public string paramHdr;
		public string paramText;
		public bool paramChecked;
		public int paramSelected;
		public bool paramDisabled;
		public string[] paramList;
		public bool paramPassword;
		public int paramColor;
		public int profileType = 0;

		public OptionCell(string paramName, string header, ArrayList list, int selected)
		{
			// The name is lowercased so the password check and classSetup can match lowercase
			// literals.
			this.paramName = paramName.ToLower();
			cellType = CellType.List;
			paramHdr = header;
			viewId = Resource.Layout.option_cell;
			// Copies the ArrayList into a string array, and any element that is not a string makes
			// the cast throw.
			paramList = new string[list.Count]; ;
			for (int i = 0; i < list.Count; i++)
				paramList[i] = (string)list[i];
			paramSelected = selected;
			classSetup();
		}

		public OptionCell(int profileType, string paramName, string header)
		{
			this.profileType = profileType;
			this.paramName = paramName;
			cellType = CellType.Link;
			paramHdr = header;
			viewId = Resource.Layout.option_cell;
			paramText = string.Empty;
			classSetup();
		}



		public OptionCell(string paramName, string header, string textValue)
		{
			this.paramName = paramName.ToLower();
			cellType = CellType.Text;
			paramHdr = header;
			viewId = Resource.Layout.option_cell;
			// A name containing "pass" or "secretkey", such as "smtppassword", marks the cell as a
			// password, so setParamText passes its text through EncryptB.XorString.
			paramPassword = this.paramName.IndexOf("pass") >= 0 || this.paramName.IndexOf("secretkey") >= 0;
			string text = textValue;
            
			setParamText(text, this.paramName.StartsWith("profile") || this.paramName.StartsWith("cloudprint"));
			classSetup();
		}


		public OptionCell(string paramName, string header, bool isChecked)
		{
			// classSetup runs after setup, so lite-mode rules can override paramChecked.
			setup(paramName, header, isChecked);
			viewId = Resource.Layout.option_cell_swch;
			classSetup();
		}

		public OptionCell(string header, bool hdr)
		{
			cellType = hdr ? CellType.Hdr : CellType.Footer;
			paramHdr = header;
			viewId = hdr ? Resource.Layout.option_cell_hdr : Resource.Layout.option_cell_fot;
		}

		public OptionCell(int profileType, string infoText, int color)
        {
			this.profileType = profileType;
			cellType = CellType.Info;
			paramHdr = infoText;
			paramColor = color;
			viewId = Resource.Layout.option_cell_info;
		}

		private void setup(string paramName, string header, bool isChecked)
		{
			this.paramName = paramName.ToLower();
			cellType = CellType.Switch;
			paramHdr = header;
			paramChecked = isChecked;
		}

		void setParamText(string value, bool encode)
		{
			paramText = value;
			// Null text becomes empty, so getParam and XorString always receive a string.
			if (paramText == null) paramText = string.Empty;
			if (paramPassword) paramText = EncryptB.XorString(paramText);
		}

		public string getParam()
		{
			// For example, a list cell named "mode" with paramList {"a","b"} and paramSelected 1
			// yields "modeb", while header, footer, switch, link and info cells yield an empty
			// string.
			return cellType == CellType.List ? paramName + paramList[paramSelected] : cellType == CellType.Text ? paramName + paramText : string.Empty;
		}

		private void classSetup()
		{
			if (!GlinkIViewController.liteVersion)
				return;

			if (paramName.Equals("filesystem") || paramName.Equals("input"))
				this.paramDisabled = true;

			// Uses an ordinal prefix match, so "logfile" is caught as well as "data". The
			// selection resets to the first entry and the switch turns off.
			if (paramName.StartsWith("log", StringComparison.Ordinal) || paramName.Equals("data"))
			{
				paramDisabled = true;
				paramSelected = 0;
				paramChecked = false;
			}
		}
	}

	public class OptionFile
	{

        public ArrayList list;

		public OptionFile()
		{
           
		}

		public static ArrayList getOptions(string fileName, bool valueType)
		{

			// For example, fileName "lang" reads Main.fileBase + "/.XMPP/langValues.txt".
			string filePath = Main.fileBase + "/.XMPP/" + fileName + "Values.txt";
            ArrayList vector = new ArrayList();

			try
			{
				StreamReader inStream = GlinkPrivileges.openInputStream(null, filePath);
				string str;

				while ((str = inStream.ReadLine()) != null)
				{
					if (str.Length <= 0)
						continue;
					if (str.StartsWith("//") || str.StartsWith("#") || str.StartsWith("$"))
						continue;

					str = str.Replace('\t', ' ');

					if (valueType)
					{
						// Tabs were replaced above, so they also split here. A line that starts
						// with a space gives i == 0 and is kept whole.
						int i = str.IndexOf(' ');
						if (i > 0)
							str = str.Substring(0, i);
					}

					vector.Add(str);
				}

				inStream.Close();
			}
			catch (System.Exception)
			{
			}

			// Any exception, such as a missing file, is swallowed, so this returns the lines read
			// before it, possibly none.
			return vector;
		}

	}
}
