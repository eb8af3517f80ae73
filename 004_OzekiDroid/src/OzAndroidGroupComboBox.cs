/*
 * Lists the group selector choices: a fixed "All" entry, then the title of each visible, non-empty
 * Android contact group from the cached group list.
 */
using Ozeki.Droid;
using System.Collections.Generic;

namespace Ozeki.Droid
{
    /// <summary>
    /// An Android groups combobox.
    /// </summary>
    public class OzAndroidGroupComboBox : OzGPC_ComboBox<string>
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public OzAndroidGroupComboBox()
            : base("Group", "No Groups",
                getGroups())
        {
        }

        private static List<string> getGroups()
        {
            List<OzAndroidGroup> groups = OzAndroidGroupsManager.GetNonEmptyVisibleGroups();
            List<string> result = new List<string>();
            // Always first; the address book treats "all", in any letter case, as no group filter.
            result.Add("All");
            foreach (OzAndroidGroup group in groups)
            {
                result.Add(group.Title);
            }
            return result;
        }
    }
}
