/*
 * Loads the visible Android contact groups that have at least one member and keeps them in a
 * static list that is filled on the first call to GetNonEmptyVisibleGroups and reused afterwards.
 * Init queries the contacts provider's group summary only while the flag is unset, and later calls
 * return the same list instance, so group changes made on the phone afterwards do not show up.
 */
using System;
using System.Collections.Generic;
using Android.Provider;
using Groups = Android.Provider.ContactsContract.Groups;

namespace Ozeki.Droid
{
    /// <summary>
    /// The Android groups manager.
    /// </summary>
    public static class OzAndroidGroupsManager
    {
        private static bool _inited = false;
        private static List<OzAndroidGroup> _groups;

        /// <summary>
        /// Gets the non empty visible groups.
        /// </summary>
        /// <returns>The non empty visible groups.</returns>
        public static List<OzAndroidGroup> GetNonEmptyVisibleGroups()
        {
            Init();
            return _groups;
        }

        private static void Init()
        {
            if (_inited)
            {
                return;
            }
            _groups = new List<OzAndroidGroup>();
            try
            {
                // The selection keeps rows whose visibility flag is 1 and whose summary member
                // count is above 0; only the ID and title columns are read back.
                Android.Database.ICursor cursor = OzFrameworkAndroid.AndroidExecutionContext.ContentResolver.Query(
                    Groups.ContentSummaryUri,
                    new String[] { Groups.InterfaceConsts.Id, Groups.InterfaceConsts.Title, Groups.InterfaceConsts.SummaryCount },
                    Groups.InterfaceConsts.GroupVisible + " = '" + "1" + "' AND " + Groups.InterfaceConsts.SummaryCount + " " + " > 0",
                    null,
                    null);
                if (cursor.MoveToFirst())
                {
                    do
                    {
                        string ID = cursor.GetString(cursor.GetColumnIndex(Groups.InterfaceConsts.Id));
                        string Title = cursor.GetString(cursor.GetColumnIndex(Groups.InterfaceConsts.Title));
                        OzAndroidGroup group = new OzAndroidGroup(ID, Title);
                        _groups.Add(group);
                    }
                    while (cursor.MoveToNext());
                }
                cursor.Close();
            }
            catch (Exception)
            {
                _inited = false;
            }
            // Set even after a caught exception, so whatever groups were collected before the
            // failure stay as the cached list.
            _inited = true;
        }
    }
}
