using System;
using System.Collections.Generic;
using no.gallavo.glink.config;
using Glink.Internal;

namespace GlinkI
{
	public class FnKey
	{
		// Quick list of the fields in the object instance
		internal int KeyCode;
		internal string Label;
		internal string Action;
		internal bool IsExtended;
		internal string Extra;

		// Maximum # of entries in the FN key list
		// or toolbar.xml
		private static int FN_MAX	   		=80;

		// Marker that introduces a hex coded character
		private static string hexUni = StringTable.GetString2(2227);

		public FnKey(string param) {
		KeyCode= -1;
		if (param==null)
			return;
		KeyCode=-2;
		string[] fields=param.Split(',');
		// A valid entry has at least 2 fields.
		if (fields.Length<2) return;
		// Decode keycap
		parseKeyCap(fields);
		// Decode the label and the action text
		parseKeyText(fields);
		// Compose sequence exists only for type=195 and a recorded macro (-2)
		IsExtended=(KeyCode==195||KeyCode==-2);
		// Reconstruct compose into a string
		parseComposeText(fields);
		}
		
		// Copy all fields from another key
		internal void CopyFrom(FnKey other) {
			KeyCode=other.KeyCode;
			Label=other.Label;
			Action=other.Action;
			IsExtended=other.IsExtended;
			Extra=other.Extra;
			}
			
		/* Empty when the action is the label itself, otherwise the label */
		internal string DisplayLabel {
			get {
			if (Action.Equals(Label))
				return string.Empty;
			return Label;
			}
		}
		
		/* Support for Unicode keys */
		private static char hexToChar(string s) {
			int m=1;
			int val=0;
			string s1=s.Substring(2).ToLower();
			char c;
			for (int i=0;i<s1.Length;i++) {
				c=s1[s1.Length-i-1];
				if (c<='9')
					c-='0';
				else
					c=(char)(c-87);
				val=c*m+val;
				m*=16;
			}
			return (char)val;
		}
		
		public static string hexToChars(string hexString) {
			int i;
			string v;
			string rslt=string.Empty;
			while (hexString.Length>0) {
				i=hexString.IndexOf(hexUni);
				if (i<0) {
					rslt+=hexString;
					break;
				}
				rslt+=hexString.Substring(0,i);
				v=hexString.Substring(i,6);
				rslt+=hexToChar(v);
				hexString=hexString.Substring(i+6);
			}
			return rslt;
		}
		
		/* char to hex string */
		public static string charToHex(string charString) {
			int i;
			bool quoted=false;
			for (i=0;i<charString.Length;i++)
				if (charString[i]>255)
					quoted=true;
			string rslt=string.Empty;
			if (!quoted)
				return charString;
			for (i=0;i<charString.Length;i++) {
				int r=charString[i];
				if (r>255) {
					rslt+=hexUni;
					int m=0x1000;
					int val;
					int mv=0xffff;
					for (int j=0;j<4;j++) {
						val=r/m;
						if (val>9)
							rslt+=(char)(val+87);
						else
							rslt+=(char)(val+48);
						mv>>=4;
						m/=16;
						r&=mv;
					}
				} else
					rslt+=charString[i];
			}
			return rslt;
		}
		// Extract any "compose" text
		private void parseComposeText(string[] fields) {
			int i;
			if (!IsExtended || fields.Length<3) {
				Extra=string.Empty;
				return;
			}
			Extra=hexToChars(fields[2]);
			for (i=3;i<fields.Length-1;i++)
				Extra=Extra+StringTable.GetString2(2166)+fields[i];
			}
		
		// Extract the label and the action
		private void parseKeyText(string[] fields) {
			if (fields[1].IndexOf(hexUni)>=0)
				Label=hexToChars(fields[1]);
			else
				Label=fields[1];
			Action=fields.Length<4 ? Label : hexToChars(fields[fields.Length-1]);
			}
		
		/* Extract key capture from the string index, -1 on error */
		private void parseKeyCap(string[] fields) {
			string v=fields[0];
			int key= -1;
			if(v.StartsWith(StringTable.GetString2(2169))||v.StartsWith(StringTable.GetString2(2172))) {
				v=v.Substring(1);
				}
			try {
				key=int.Parse(v);
			} catch {};
			KeyCode=key;
			return;
		}
		/* Build the string that is written to the configuration */
		internal string ToConfigString() {
		string first;
		if (IsExtended)
			first=StringTable.GetString2(2166)+Action;
		else if (!Action.Equals(Label))
			first=StringTable.GetString2(2175)+Action;
		else
			first=string.Empty;
		return KeyCode+StringTable.GetString2(2166)+charToHex(Label)
			+(IsExtended ? StringTable.GetString2(2166)+charToHex(Extra) : string.Empty)
			+charToHex(first);
		}
		/* Create this "fn" string for toolBar.xml lookup */
		internal static string GetConfigKey(int nr) {
			if (nr>0)
				return StringTable.GetString2(2180)+nr+StringTable.GetString2(2195);
			return StringTable.GetString2(2204);
		}
		/* In this code, accumulate the keys from a named entry, return null when none */
		internal static List<FnKey> LoadKeys(ToolBar tbf, int nr) {
			List<FnKey> s= new List<FnKey>();
			string fn=GetConfigKey(nr);
			for(int i=0;i<FN_MAX;i++) {
				FnKey l=new FnKey(tbf.getStringValue(fn+i));
				if (l.KeyCode==-1)
					break;
				if (l.Label==null) // This is a comment
					continue;
				s.Add(l);
			};
			if (s.Count > 0)
				return s;
			return null;
		}
		/* Get a List of FN keys from toolbar.xml */
		internal static List<List<FnKey>> LoadKeyPages(ToolBar tbf) {
			List<List<FnKey>> accum= new List<List<FnKey>>();
			List<FnKey> n;
			for (int i=0;i<20;i++) {
				n=LoadKeys(tbf,i);
				if (n==null)
					break;
				accum.Add(n);
			}
			if (accum.Count<=0)
				accum.Add(new List<FnKey>());
			return accum;
		}
		/* test if two key sequences differ */
		internal bool IsDifferentFrom(FnKey f) {
			if (KeyCode!=f.KeyCode)
				return true;
			if (!Action.Equals(f.Action))
				return true;
			if (!Label.Equals(f.Label))
				return true;
			if (!Extra.Equals(f.Extra))
				return true;
			// All else return false
			return false;
		}
	}
}
