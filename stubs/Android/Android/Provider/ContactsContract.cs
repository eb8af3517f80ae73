// Stand-in for the Android API: Android.Provider.ContactsContract, the names of the contacts provider's
// tables, columns and kinds of data.
using Android.Content.Res;
using Uri = Android.Net.Uri;

namespace Android.Provider
{
    public static class ContactsContract
    {
        const string Authority = "content://com.android.contacts/";

        /// <summary>
        /// The columns every data row has; a kind of data gives them its own meaning.
        /// </summary>
        public class DataColumns
        {
            public const string Id = "_id";
            public const string Mimetype = "mimetype";
            public const string RawContactId = "raw_contact_id";
            public const string IsPrimary = "is_primary";
            public const string InVisibleGroup = "in_visible_group";
            public const string DisplayName = "display_name";
            public const string Data1 = "data1";
            public const string Data2 = "data2";
            public const string Data3 = "data3";
            public const string Data4 = "data4";
            public const string Data7 = "data7";
            public const string Data8 = "data8";
            public const string Data9 = "data9";
            public const string Data10 = "data10";
            public const string Data15 = "data15";
        }

        public static class Data
        {
            public static readonly Uri ContentUri = new Android.Net.StringUri(Authority + "data");
            public const string ContentType = "vnd.android.cursor.dir/data";

            public class InterfaceConsts : DataColumns
            {
            }
        }

        public static class RawContacts
        {
            public static readonly Uri ContentUri = new Android.Net.StringUri(Authority + "raw_contacts");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayNamePrimary = "display_name";
            }
        }

        public static class Groups
        {
            public static readonly Uri ContentUri = new Android.Net.StringUri(Authority + "groups");
            public static readonly Uri ContentSummaryUri = new Android.Net.StringUri(Authority + "groups_summary");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string Title = "title";
                public const string GroupVisible = "group_visible";
                public const string SummaryCount = "summ_count";
            }
        }

        public static class DisplayPhoto
        {
            public static readonly Uri ContentUri = new Android.Net.StringUri(Authority + "display_photo");
        }

        public static class CommonDataKinds
        {
            public static class StructuredName
            {
                public const string ContentItemType = "vnd.android.cursor.item/name";
            }

            public static class Email
            {
                public const string ContentItemType = "vnd.android.cursor.item/email_v2";

                public class InterfaceConsts : DataColumns
                {
                }

                /// <summary>
                /// The resources are ignored here: a custom type with a non-empty label gives the
                /// label, and every other case gives the enum name (Home, Work, Mobile, Other or
                /// Custom), where Android reads a localized string from the resources.
                /// </summary>
                public static string GetTypeLabel(Resources res, EmailDataKind type, string label)
                {
                    return type == EmailDataKind.Custom && !string.IsNullOrEmpty(label) ? label : type.ToString();
                }
            }

            public static class Phone
            {
                public const string ContentItemType = "vnd.android.cursor.item/phone_v2";
                public static readonly Uri ContentUri = new Android.Net.StringUri(Authority + "data/phones");

                public class InterfaceConsts : DataColumns
                {
                }

                /// <summary>
                /// Only the two fax types get Android's wording; every other type gives its enum
                /// name, such as Mobile or Pager, and the resources are ignored, where Android
                /// looks up localized strings.
                /// </summary>
                public static string GetTypeLabel(Resources res, PhoneDataKind type, string label)
                {
                    switch (type)
                    {
                        case PhoneDataKind.Custom: return string.IsNullOrEmpty(label) ? "Custom" : label;
                        case PhoneDataKind.FaxWork: return "Work Fax";
                        case PhoneDataKind.FaxHome: return "Home Fax";
                        default: return type.ToString();
                    }
                }
            }

            public static class Im
            {
                public const string ContentItemType = "vnd.android.cursor.item/im";
                public const string Protocol = "data5";
                public const string CustomProtocol = "data6";

                public class InterfaceConsts : DataColumns
                {
                }

                public static string GetTypeLabel(Resources res, IMTypeDataKind type, string label)
                {
                    return type == IMTypeDataKind.Custom && !string.IsNullOrEmpty(label) ? label : type.ToString();
                }

                public static string GetProtocolLabel(Resources res, IMProtocolDataKind type, string label)
                {
                    switch (type)
                    {
                        // A custom protocol gives the label as it stands, even when it is null or
                        // empty, where Android falls back to its localized "Custom" string.
                        case IMProtocolDataKind.Custom: return label;
                        case IMProtocolDataKind.Aim: return "AIM";
                        case IMProtocolDataKind.Msn: return "Windows Live";
                        case IMProtocolDataKind.Qq: return "QQ";
                        case IMProtocolDataKind.GoogleTalk: return "Hangouts";
                        case IMProtocolDataKind.Icq: return "ICQ";
                        default: return type.ToString();
                    }
                }
            }

            public static class Website
            {
                public const string ContentItemType = "vnd.android.cursor.item/website";

                public class InterfaceConsts : DataColumns
                {
                }
            }

            public static class StructuredPostal
            {
                public const string ContentItemType = "vnd.android.cursor.item/postal-address_v2";
                public const string Street = "data4";
                public const string City = "data7";
                public const string Region = "data8";
                public const string Postcode = "data9";
                public const string Country = "data10";

                public class InterfaceConsts : DataColumns
                {
                }
            }

            public static class Photo
            {
                public const string ContentItemType = "vnd.android.cursor.item/photo";
                public const string PhotoFileId = "data14";
            }

            public static class Identity
            {
                public const string ContentItemType = "vnd.android.cursor.item/identity";

                public class InterfaceConsts : DataColumns
                {
                }
            }

            public static class GroupMembership
            {
                public const string ContentItemType = "vnd.android.cursor.item/group_membership";
                public const string GroupRowId = "data1";
            }

            public static class Note
            {
                public const string ContentItemType = "vnd.android.cursor.item/note";

                public class InterfaceConsts : DataColumns
                {
                }
            }
        }
    }
}
