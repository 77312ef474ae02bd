/*
 * Converts group records between colon-separated text lines and objects, numbering groups from a
 * static counter shared by every Group. Parsing reads an ID, a name, an administrator flag, as
 * many create permissions as fields remain, and an optional run-scripts flag.
 */
using System;

namespace no.gallavo.glink.config
{
    public class Group : LogonObject
    {
        /// <summary>
        /// Shared by all instances; parsed IDs raise it, so a later new group gets a higher ID,
        /// e.g. after parsing 7 the next is 8.
        /// </summary>
        private static int g_intHighestDeptUserGroupID = 0;

        public Group()
        {
            logonId = ++g_intHighestDeptUserGroupID;
        }

        public Group(string line)
        {
            int i = 0;
            string[] elems = line.Split(new char[] { ':' });

            try
            {
                logonId = Int32.Parse(elems[i++]);
                if (logonId > g_intHighestDeptUserGroupID)
                {
                    g_intHighestDeptUserGroupID = logonId;
                }
            }
            catch (Exception)
            {
                // An unparsable ID takes the next counter value instead.
                logonId = ++g_intHighestDeptUserGroupID;
            }

            // A line with fewer than three fields throws an index exception here or on the next
            // line.
            userName = elems[i++];
            administrator = (elems[i++].Equals(Glink.Internal.StringTable.GetString2(23866)));

            for (int idx = 0; idx < createPermissions.Length; idx++)
            {
                // A short line leaves the remaining permissions at their current values.
                if (elems.Length <= i)
                {
                    break;
                }
                createPermissions[idx] = (elems[i++].Equals(Glink.Internal.StringTable.GetString2(23866)));
            }
            if (elems.Length > i)
            {
                runScripts = (elems[i].Equals(Glink.Internal.StringTable.GetString2(23866)));
            }
        }

        public string toFileString()
        {
            string s = string.Empty;

            if (userName == null)
            {
                // A group without a name produces no line.
                return null;
            }

            s = logonId + Glink.Internal.StringTable.GetString2(11458) + userName;
            // Each flag is written as one of two string-table entries, in the same order the
            // parsing constructor reads them.
            s += (administrator) ? Glink.Internal.StringTable.GetString2(44437) : Glink.Internal.StringTable.GetString2(44442);
            for (int idx = 0; idx < createPermissions.Length; idx++)
            {
                s += (createPermissions[idx]) ? Glink.Internal.StringTable.GetString2(44437) : Glink.Internal.StringTable.GetString2(44442);
            }
            s += (runScripts) ? Glink.Internal.StringTable.GetString2(44437) : Glink.Internal.StringTable.GetString2(44442);
            return s;
        }
    }
}
