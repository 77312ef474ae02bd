using System;
using System.Collections;
using static Glink.Internal.StringTable;

namespace no.gallavo.glink.config
{

	/// <summary>
	/// GLink tool bar profile.
	/// </summary>
	public class ToolBar : Profile
	{
		public static string[][] toolbarOptionNames = new string[][]
		{
									new string[] {GetString2(8995), GetString2(8128), null, null, GetString2(34188)},
									new string[] {GetString2(9036), GetString2(8128), null, null, GetString2(34188)},
									new string[] {GetString2(44405), GetString2(8128), null, GetString2(51877)},
									new string[] {GetString2(44414), GetString2(8128), null, GetString2(51886)}
		};
		public static Hashtable toolbarOptions = null;

		/// <summary>
		/// Key of the template value.
		/// </summary>
		private static string TEMPLATE = GetString2(58359);
		
		/// <summary>
		/// Create a ToolBar with the specified name.
		/// </summary>
		/// <param name="name"> Name of the profile. </param>
		public ToolBar(string name) : base(name)
		{
			canInherit = (false);

			if (toolbarOptions == null)
			{
				toolbarOptions = new Hashtable(toolbarOptionNames.Length);
				for (int i = 0;i < toolbarOptionNames.Length;++i)
				{
					toolbarOptions.Add(toolbarOptionNames[i][0].ToLower(), toolbarOptionNames[i]);
				}
			}
			options = toolbarOptions;
		}

		/// <returns> The name of this toolbar object. </returns>
		public string getHelpName()
		{
			return GetString2(58313);
		}

		/// <returns>The template name. </returns>
		public string templateName
		{
			get
			{
				string value = getStringValue(TEMPLATE);
				if (value == null)
				{
					value = GetString2(58342);
				}
				return value;
			}
			set
			{
				values.Add(TEMPLATE, value);
			}
		}

		/// <summary>
		/// If this is the current tool bar, have the control update the tool bar.
		/// </summary>
		public override void setup(GlinkMain main)
		{
			if (main.glinkControl != null)
			{
				if (main.config != null && main.config.toolbar != null)
				{
					if (this.name.Equals(main.config.toolbar.name))
					{
						main.glinkControl.internalCommand(105, null);
					}
				}
			}
		}

		public string buttonScaleX;
		public string buttonScaleY;
	}

}
