/*
 * Parses bracket headers followed by key=value lines, one profile per call, peeking so it stops
 * before the next header, which the following call then reads.
 */
using System;
using System.IO;

namespace no.gallavo.glink.config 
{
	public class ProfileReader : StreamReader 
	{

		public ProfileReader(StreamReader r) : base(r.BaseStream,r.CurrentEncoding ) 
		{
		}

		public Profile readProfile( int type) 
		{
			string s;
			Profile currentProfile = null;
			try 
			{
				while (true) 
				{
					if (currentProfile != null) 
					{
						if (Convert.ToInt16(Peek()) == '[') {
							currentProfile.setChanged(false);
							return currentProfile;
						}
					}
					s = ReadLine();
					if (s == null) 
					{
						return currentProfile;
					}
					if (s.IndexOf('[') == 0) 
					{
						// The name drops the first and last characters, so "[Home]" gives "Home".
						currentProfile = Profile.createProfile(s.Substring(1,s.Length - 2), type);
					} 
					else if (currentProfile != null) 
					{
						int index = s.IndexOf('=');
						// Lines before any header, or without an '=' after at least one character,
						// are ignored, and keys are lowercased.
						if (index > 0) 
						{
							String key = s.Substring(0,index);
							String val= s.Substring(index + 1);
							currentProfile.setValue(key.ToLower(),val);
						}
					}
				}
			} 
			catch (IOException) 
			{
				return null;
			}
		}	
	}
}
