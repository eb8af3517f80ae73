// Stand-in for the Android contacts provider (content://com.android.contacts): the phone's address
// book in memory, which ContentResolver hands the contacts URIs to. It starts empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Uri = Android.Net.Uri;
using Kinds = Android.Provider.ContactsContract.CommonDataKinds;

namespace Android.Provider
{
    internal static class ContactsProvider
    {
        const string Authority = "content://com.android.contacts/";

        static readonly object _sync = new object();
        static readonly List<Dictionary<string, object>> _rawContacts = new List<Dictionary<string, object>>();
        static readonly List<Dictionary<string, object>> _data = new List<Dictionary<string, object>>();
        static readonly List<Dictionary<string, object>> _groups = new List<Dictionary<string, object>>();
        static long _nextId = 1;

        /// <summary>
        /// Whether the URI is one of this provider's.
        /// </summary>
        internal static bool Handles(Uri uri)
        {
            return uri != null && uri.ToString().StartsWith(Authority, StringComparison.Ordinal);
        }

        /// <summary>
        /// The rows of a table (data rows with their contact's visibility and display name, groups
        /// with their member count) that match the selection, with the projected columns (all when
        /// null).
        /// </summary>
        internal static ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            lock (_sync)
            {
                // The sort order is ignored: rows come in insertion order, where Android sorts
                // them as the order asks.
                var rows = Rows(uri).Where(Matcher(selection, selectionArgs)).ToList();
                var columns = projection ?? Columns(uri);
                return new RowCursor(columns, rows.Select(r => columns.Select(c => r.TryGetValue(c, out var v) ? v : null).ToArray()));
            }
        }

        /// <summary>
        /// Adds a raw contact, a data row or a group; the URI of the new row.
        /// </summary>
        internal static Uri Insert(Uri uri, ContentValues values)
        {
            lock (_sync)
            {
                var row = new Dictionary<string, object>(values.Values);
                // One counter serves all three tables, so a raw contact, a data row and a group
                // never share an id, unlike Android, where each table numbers its own rows.
                long id = _nextId++;
                row["_id"] = id;
                switch (Table(uri))
                {
                    case "raw_contacts":
                        _rawContacts.Add(row);
                        break;
                    case "data":
                        if (!row.ContainsKey(ContactsContract.DataColumns.RawContactId) || !row.ContainsKey(ContactsContract.DataColumns.Mimetype))
                            throw new ArgumentException("Data rows need raw_contact_id and mimetype");
                        if (Kinds.Photo.ContentItemType.Equals(row[ContactsContract.DataColumns.Mimetype]))
                            row[Kinds.Photo.PhotoFileId] = id;
                        _data.Add(row);
                        break;
                    case "groups":
                        if (!row.ContainsKey(ContactsContract.Groups.InterfaceConsts.GroupVisible))
                            row[ContactsContract.Groups.InterfaceConsts.GroupVisible] = 0L;
                        _groups.Add(row);
                        break;
                    default:
                        throw new ArgumentException("Unknown URI " + uri);
                }
                return ContentUris.WithAppendedId(uri, id);
            }
        }

        /// <summary>
        /// Removes the matching rows (a raw contact with its data rows); how many were removed.
        /// </summary>
        internal static int Delete(Uri uri, string selection, string[] selectionArgs)
        {
            lock (_sync)
            {
                var text = uri.ToString();
                var match = Matcher(selection, selectionArgs);
                long single = ContentUris.ParseId(uri);
                Func<Dictionary<string, object>, bool> pick = single >= 0 && char.IsDigit(text[text.Length - 1])
                    ? r => Equals(r["_id"], single) && match(r)
                    : match;
                switch (Table(uri))
                {
                    // Deleting a raw contact removes it and its data rows at once, where Android,
                    // for a caller that is not a sync adapter, only marks the raw contact as
                    // deleted.
                    case "raw_contacts":
                        var gone = _rawContacts.Where(pick).Select(r => r["_id"]).ToList();
                        _rawContacts.RemoveAll(r => gone.Contains(r["_id"]));
                        _data.RemoveAll(r => gone.Contains(r[ContactsContract.DataColumns.RawContactId]));
                        return gone.Count;
                    case "data":
                        return _data.RemoveAll(r => pick(r));
                    case "groups":
                        return _groups.RemoveAll(r => pick(r));
                    default:
                        throw new ArgumentException("Unknown URI " + uri);
                }
            }
        }

        /// <summary>
        /// The picture of a display photo URI; throws when there is none.
        /// </summary>
        internal static AssetFileDescriptor OpenDisplayPhoto(Uri uri)
        {
            lock (_sync)
            {
                long id = ContentUris.ParseId(uri);
                var row = _data.FirstOrDefault(r => Equals(r["_id"], id) && r.TryGetValue(ContactsContract.DataColumns.Data15, out var b) && b is byte[]);
                if (row == null)
                    throw new FileNotFoundException("No photo " + uri);
                return new AssetFileDescriptor((byte[])row[ContactsContract.DataColumns.Data15]);
            }
        }

        /// <summary>
        /// Every column of the table, as a query without a projection gives them.
        /// </summary>
        static string[] Columns(Uri uri)
        {
            switch (Table(uri))
            {
                case "raw_contacts":
                    return new[] { "_id", ContactsContract.RawContacts.InterfaceConsts.DisplayNamePrimary };
                case "groups":
                    return new[] { "_id", ContactsContract.Groups.InterfaceConsts.Title, ContactsContract.Groups.InterfaceConsts.GroupVisible };
                case "groups_summary":
                    return new[] { "_id", ContactsContract.Groups.InterfaceConsts.Title, ContactsContract.Groups.InterfaceConsts.GroupVisible, ContactsContract.Groups.InterfaceConsts.SummaryCount };
                default:
                    return new[] { "_id", ContactsContract.DataColumns.RawContactId, ContactsContract.DataColumns.Mimetype, ContactsContract.DataColumns.IsPrimary,
                        ContactsContract.DataColumns.InVisibleGroup, ContactsContract.DataColumns.DisplayName }
                        .Concat(Enumerable.Range(1, 15).Select(i => "data" + i)).ToArray();
            }
        }

        static string Table(Uri uri)
        {
            var path = uri.ToString().Substring(Authority.Length);
            var slash = path.IndexOf('/');
            return slash < 0 ? path : path.Substring(0, slash);
        }

        static IEnumerable<Dictionary<string, object>> Rows(Uri uri)
        {
            var path = uri.ToString().Substring(Authority.Length);
            switch (path)
            {
                case "raw_contacts":
                    return _rawContacts.Select(r => new Dictionary<string, object>(r));
                case "data":
                    return _data.Select(DataRow);
                case "data/phones":
                    return _data.Where(r => Kinds.Phone.ContentItemType.Equals(r[ContactsContract.DataColumns.Mimetype])).Select(DataRow);
                case "groups":
                    return _groups.Select(r => new Dictionary<string, object>(r));
                case "groups_summary":
                    return _groups.Select(GroupRow);
                default:
                    throw new ArgumentException("Unknown URI " + uri);
            }
        }

        /// <summary>
        /// A data row joined with its contact: the contact's display name (its structured name) and
        /// whether it is shown (every contact is).
        /// </summary>
        static Dictionary<string, object> DataRow(Dictionary<string, object> data)
        {
            var row = new Dictionary<string, object>(data);
            var rawId = data[ContactsContract.DataColumns.RawContactId];
            var name = _data.FirstOrDefault(r => Equals(r[ContactsContract.DataColumns.RawContactId], rawId)
                && Kinds.StructuredName.ContentItemType.Equals(r[ContactsContract.DataColumns.Mimetype]));
            var raw = _rawContacts.FirstOrDefault(r => Equals(r["_id"], rawId));
            object displayName = null;
            if (name != null)
                name.TryGetValue(ContactsContract.DataColumns.Data1, out displayName);
            if (displayName == null && raw != null)
                raw.TryGetValue(ContactsContract.RawContacts.InterfaceConsts.DisplayNamePrimary, out displayName);
            row[ContactsContract.DataColumns.DisplayName] = displayName;
            // Android computes in_visible_group from the groups the contact belongs to; here every
            // data row reads 1.
            row[ContactsContract.DataColumns.InVisibleGroup] = 1L;
            if (!row.ContainsKey(ContactsContract.DataColumns.IsPrimary))
                row[ContactsContract.DataColumns.IsPrimary] = 0L;
            return row;
        }

        /// <summary>
        /// A group with the number of contacts in it.
        /// </summary>
        static Dictionary<string, object> GroupRow(Dictionary<string, object> group)
        {
            var row = new Dictionary<string, object>(group);
            var id = Convert.ToString(group["_id"], CultureInfo.InvariantCulture);
            row[ContactsContract.Groups.InterfaceConsts.SummaryCount] = (long)_data
                .Where(r => Kinds.GroupMembership.ContentItemType.Equals(r[ContactsContract.DataColumns.Mimetype])
                    && Convert.ToString(r.TryGetValue(Kinds.GroupMembership.GroupRowId, out var g) ? g : null, CultureInfo.InvariantCulture) == id)
                .Select(r => r[ContactsContract.DataColumns.RawContactId]).Distinct().Count();
            return row;
        }

        /// <summary>
        /// Only selections built from column-operator-value terms joined by AND are understood; OR,
        /// LIKE, IN, IS NULL, parentheses and functions, which SQLite accepts, throw
        /// ArgumentException here.
        /// </summary>
        static readonly Regex Term = new Regex(@"^\s*(\w+)\s*(=|!=|<>|>=|<=|>|<)\s*('([^']*)'|\?|[-\w.]+)\s*$");

        /// <summary>
        /// The selection as SQLite reads it, for terms "column op value" joined by AND; the value is
        /// quoted, a bare number or a '?' taken from the arguments in order. Numbers compare as numbers.
        /// </summary>
        static Func<Dictionary<string, object>, bool> Matcher(string selection, string[] selectionArgs)
        {
            if (string.IsNullOrWhiteSpace(selection))
                return r => true;
            var tests = new List<Func<Dictionary<string, object>, bool>>();
            int arg = 0;
            foreach (var part in Regex.Split(selection, @"\s+AND\s+", RegexOptions.IgnoreCase))
            {
                var m = Term.Match(part);
                if (!m.Success)
                    throw new ArgumentException("near \"" + part + "\": syntax error");
                var column = m.Groups[1].Value;
                var op = m.Groups[2].Value;
                string value = m.Groups[3].Value == "?" ? selectionArgs[arg++]
                    : m.Groups[4].Success ? m.Groups[4].Value : m.Groups[3].Value;
                tests.Add(r => Compare(r.TryGetValue(column, out var v) ? v : null, op, value));
            }
            return r => tests.All(t => t(r));
        }

        static bool Compare(object stored, string op, string value)
        {
            if (stored == null)
                return false;
            var text = stored is byte[] ? null : Convert.ToString(stored, CultureInfo.InvariantCulture);
            int cmp;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var a)
                && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var b))
                cmp = a.CompareTo(b);
            else
                cmp = string.CompareOrdinal(text, value);
            switch (op)
            {
                case "=": return cmp == 0;
                case "!=":
                case "<>": return cmp != 0;
                case ">": return cmp > 0;
                case "<": return cmp < 0;
                case ">=": return cmp >= 0;
                default: return cmp <= 0;
            }
        }
    }
}
