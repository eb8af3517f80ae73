/*
 * Imports the device address book from the Android contacts provider into OzContact objects and
 * writes managed contacts back into it. Import takes every raw contact ID and builds a named base
 * contact from its visible Data rows. It then runs one or more queries per kind of data to add
 * phones, emails, notes, groups, IM accounts, address parts, web pages, identities and the photo.
 * Results are cached in a static dictionary keyed by raw contact ID, which GetContacts rebuilds
 * only on first use or when asked to. Export goes the other way: a raw contact with name rows, an
 * identity row in IdentityNamespace that later lookups and removals search for, one Data row per
 * supported detail, then the picture.
 */
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using static Ozeki.Droid.OzFrameworkAndroid;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Uri = Android.Net.Uri;
using Path = System.IO.Path;

namespace Ozeki.Droid
{
    /// <summary>
    /// Every provider access goes through AndroidExecutionContext's ContentResolver, and label
    /// lookups use its Resources. The only shared state is the import cache and its flag below. The
    /// write and remove methods never touch that cache, so it shows their effects only after
    /// GetContacts(true).
    /// </summary>
    public static class OzAndroidContactsManager
    {
        /// <summary>
        /// Set by the first import; later calls use the cache unless they force a refresh.
        /// </summary>
        private static bool _inited;
        /// <summary>
        /// Null until Init first runs, and keyed by raw contact ID. A forced refresh swaps in a
        /// whole new dictionary instead of editing this one, so a collection taken earlier from
        /// GetContacts keeps showing the previous import.
        /// </summary>
        private static ConcurrentDictionary<long, OzContact> _contacts;

        /// <summary>
        /// Returns a cursor over one raw contact's Data rows of one MIME type, and the caller must
        /// close it. A null projection asks for every column. Any exception from the query is
        /// swallowed and gives null, and each caller in this class checks for null before reading.
        /// </summary>
        private static ICursor GetContactData(string mimeType, long rawContactID, string[] projection)
        {
            try
            {
                var contentResolver = AndroidExecutionContext.ContentResolver;
                // The values are quoted into the selection text. Example: raw contact 42 and the
                // email type give "mimetype = '<email type>' AND raw_contact_id = '42'".
                var selection = string.Format("{0} = '{1}' AND {2} = '{3}'", ContactsContract.Data.InterfaceConsts.Mimetype, mimeType, ContactsContract.Data.InterfaceConsts.RawContactId, rawContactID);
                var cursor = contentResolver.Query(ContactsContract.Data.ContentUri, projection, selection, null, null);
                return cursor;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Narrow projection for readers that need only DATA1, plus the two filter columns. The
        /// website reader uses it, and so does the group-membership reader, whose GROUP_ROW_ID
        /// column is DATA1.
        /// </summary>
        private static ICursor GetContactData(string mimeType, long rawContactID)
        {
            var projection = new string[] { ContactsContract.Data.InterfaceConsts.Data1, ContactsContract.Data.InterfaceConsts.RawContactId, ContactsContract.Data.InterfaceConsts.Mimetype };
            return GetContactData(mimeType, rawContactID, projection);
        }

        /// <summary>
        /// Lists the _id of every raw contact the provider returns, with no filter and no sort
        /// order. It therefore includes raw contacts with no visible rows, which ImportContact
        /// later drops.
        /// </summary>
        private static List<long> GetRawContacts()
        {
            var result = new List<long>();
            var contentResolver = AndroidExecutionContext.ContentResolver;
            var uri = ContactsContract.RawContacts.ContentUri;
            string[] projection = { ContactsContract.RawContacts.InterfaceConsts.Id };
            var rawContactsTableCursor = contentResolver.Query(uri, projection, null, null, null);
            while (rawContactsTableCursor.MoveToNext())
            {
                result.Add(rawContactsTableCursor.GetLong(rawContactsTableCursor.GetColumnIndex(ContactsContract.RawContacts.InterfaceConsts.Id)));
            }
            rawContactsTableCursor.Close();
            return result;
        }

        /// <summary>
        /// Inserts one Data row for a raw contact and returns the new row's URI, or null when
        /// anything throws. additionalData goes in first, so DATA1, DATA2, MIMETYPE and
        /// RAW_CONTACT_ID, put afterwards, replace any same-named key from it. Example:
        /// AddEmailToContact(7, "a@b") writes data1 "a@b", data2 "0", the email MIME type and
        /// raw_contact_id 7.
        /// </summary>
        private static Uri AddDatatoContact(long rawContactID,
            string data1,
            string contentItemType,
            Dictionary<string, string> additionalData = null,
            string data2 = "0")
        {
            try
            {
                var contentValues = new ContentValues();
                if (additionalData != null)
                {
                    foreach (var additionalItem in additionalData)
                    {
                        contentValues.Put(additionalItem.Key, additionalItem.Value);
                    }
                }
                contentValues.Put(ContactsContract.Data.InterfaceConsts.Data1, data1);
                // DATA2 is skipped when null or empty. The note, address, group and name writers
                // pass null so the column stays unset, while AddOzekiIdentity uses this slot for
                // IdentityNamespace.
                if (!string.IsNullOrEmpty(data2))
                {
                    contentValues.Put(ContactsContract.Data.InterfaceConsts.Data2, data2);
                }
                contentValues.Put(ContactsContract.Data.InterfaceConsts.Mimetype, contentItemType);
                contentValues.Put(ContactsContract.Data.InterfaceConsts.RawContactId, rawContactID);
                var uri = AndroidExecutionContext.ContentResolver.Insert(ContactsContract.Data.ContentUri, contentValues);

                // Runs after every single insert, so a push with many details sends one change
                // notification per row.
                AndroidExecutionContext.ContentResolver.NotifyChange(ContactsContract.Data.ContentUri, null);
                return uri;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Inserts a row built only from the given column map, with nothing added. rawContactID is
        /// not written, so the map must supply every column itself, including the MIME type and raw
        /// contact ID. Returns null when the insert throws.
        /// </summary>
        private static Uri AddDatatoContact(long rawContactID, Dictionary<string, string> data)
        {
            try
            {
                var contentValues = new ContentValues();
                if (data != null)
                {
                    foreach (var additionalItem in data)
                    {
                        contentValues.Put(additionalItem.Key, additionalItem.Value);
                    }
                }
                var uri = AndroidExecutionContext.ContentResolver.Insert(ContactsContract.Data.ContentUri, contentValues);

                AndroidExecutionContext.ContentResolver.NotifyChange(ContactsContract.Data.ContentUri, null);
                return uri;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        private static void ParseAdrressFromDetails(long rawContactID, List<OzManagedItem> details)
        {
        }

        /// <summary>
        /// Returns a contact with only Name set. It gives null when the raw contact has no Data row
        /// in a visible group or when any query throws. Up to three queries run: an existence check
        /// on visible rows, the structured-name row's DATA1, and then, only if that name is null or
        /// empty, the DISPLAY_NAME column of the first visible row.
        /// </summary>
        private static OzContact GetBaseContactInfo(long rawContactID)
        {
            try
            {
                var name = string.Empty;
                var contentResolver = AndroidExecutionContext.ContentResolver;
                string[] projection = { ContactsContract.Data.InterfaceConsts.RawContactId, ContactsContract.Data.InterfaceConsts.InVisibleGroup };
                var selection = string.Format("{0} = '{1}' AND {2} = '{3}'", ContactsContract.Data.InterfaceConsts.RawContactId, rawContactID, ContactsContract.Data.InterfaceConsts.InVisibleGroup, "1");
                var cursor = AndroidExecutionContext.ContentResolver.Query(ContactsContract.Data.ContentUri, projection, selection, null, null);
                // This first query only tests whether a visible row exists. Raw contacts without
                // one are skipped entirely, and ImportContacts leaves them out of the result.
                if (!cursor.MoveToFirst())
                {
                    cursor.Close();
                    return null;
                }
                cursor.Close();

                string[] projection2 = { ContactsContract.Data.InterfaceConsts.RawContactId, ContactsContract.Data.InterfaceConsts.Data1 };
                // Same visible-row filter, narrowed to the structured-name MIME type. For that row
                // DATA1 holds the display name.
                var selection2 = string.Format("{0} = '{1}' AND {2} = '{3}' AND {4} = '{5}'", ContactsContract.Data.InterfaceConsts.RawContactId, rawContactID, ContactsContract.Data.InterfaceConsts.InVisibleGroup, "1", ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.StructuredName.ContentItemType);
                var cursor3 = AndroidExecutionContext.ContentResolver.Query(ContactsContract.Data.ContentUri, projection2, selection2, null, null);
                if (cursor3.MoveToFirst())
                {
                    name = cursor3.GetString(cursor3.GetColumnIndex(ContactsContract.Data.InterfaceConsts.Data1));
                }
                cursor3.Close();

                // Fallback when the raw contact has no structured-name row, or its name is empty.
                // The first visible row of any type supplies the joined DISPLAY_NAME, which may
                // still be null.
                if (string.IsNullOrEmpty(name))
                {
                    string[] projection4 = { ContactsContract.Data.InterfaceConsts.RawContactId, ContactsContract.Data.InterfaceConsts.DisplayName };
                    var selection4 = string.Format("{0} = '{1}' AND {2} = '{3}'", ContactsContract.Data.InterfaceConsts.RawContactId, rawContactID, ContactsContract.Data.InterfaceConsts.InVisibleGroup, "1");
                    var cursor4 = AndroidExecutionContext.ContentResolver.Query(ContactsContract.Data.ContentUri, projection4, selection4, null, null);
                    if (cursor4.MoveToFirst())
                    {
                        name = cursor4.GetString(cursor4.GetColumnIndex(ContactsContract.Data.InterfaceConsts.DisplayName));
                    }
                    cursor4.Close();
                }

                // Only the name is filled here. ImportContact then passes this same object to each
                // detail reader in turn.
                var contact = new OzContact()
                {
                    Name = name
                };

                return contact;
            }
            catch (Exception e)
            {
            }

            // Reached only when a query or read inside the try threw.
            return null;
        }

        /// <summary>
        /// Adds each email row of the raw contact. A row with IS_PRIMARY "1" becomes contact.Email
        /// and is not added as a detail, and if several are flagged the last one read wins. Every
        /// other row becomes an email detail whose Comment is its type label. A null cursor leaves
        /// the contact unchanged.
        /// </summary>
        private static void GetEmailAddressesForContact(OzContact contact, long rawContactID)
        {
            var emailCursor = GetContactData(ContactsContract.CommonDataKinds.Email.ContentItemType, rawContactID, null);
            if (emailCursor == null)
            {
                return;
            }
            while (emailCursor.MoveToNext())
            {
                var emailAddress = emailCursor.GetString(emailCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Email.InterfaceConsts.Data1));
                int emailType = emailCursor.GetInt(emailCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Email.InterfaceConsts.Data2));
                string primary = emailCursor.GetString(emailCursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.IsPrimary));
                string customLabel = emailCursor.GetString(emailCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Email.InterfaceConsts.Data3));
                // GetTypeLabel maps the stored type number to the platform's localized label. For
                // the custom type it uses the DATA3 text instead.
                string emailLabel = ContactsContract.CommonDataKinds.Email.GetTypeLabel(AndroidExecutionContext.Resources, (EmailDataKind)emailType, customLabel);
                var detail = new OzContactDetail_EmailAddress()
                {
                    DataValue = emailAddress,
                    Comment = emailLabel
                };
                if (primary == "1")
                {
                    contact.Email = emailAddress;
                }
                else
                {
                    contact.Add(detail);
                }
            }

            emailCursor.Close();
        }

        /// <summary>
        /// Queries the phone content URI with the raw contact ID as a bound argument, and adds each
        /// number as a phone detail labelled by its type. A number equal to contact.PhoneNumber is
        /// not added again. Unlike the other readers this does not go through GetContactData, so a
        /// query exception is not caught here and leaves ImportContact.
        /// </summary>
        private static void GetAdditionalPhoneNumbersForContact(OzContact contact, long androidContactID)
        {
            var additionalPhoneCursor = AndroidExecutionContext.ContentResolver.Query(ContactsContract.CommonDataKinds.Phone.ContentUri, null,
                ContactsContract.Data.InterfaceConsts.RawContactId + " = ?", new[] { androidContactID.ToString() }, null);
            while (additionalPhoneCursor.MoveToNext())
            {
                var number = additionalPhoneCursor.GetString(additionalPhoneCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data1));
                int phoneType = additionalPhoneCursor.GetInt(additionalPhoneCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data2));
                string customLabel = additionalPhoneCursor.GetString(additionalPhoneCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data3));
                string phoneLabel = ContactsContract.CommonDataKinds.Phone.GetTypeLabel(AndroidExecutionContext.Resources, (PhoneDataKind)phoneType, customLabel);
                var detail = new OzContactDetail_PhoneNumber()
                {
                    DataValue = number,
                    Comment = phoneLabel
                };
                // Plain string comparison, so a number stored with different spacing or
                // punctuation still counts as different and is added.
                if (contact.PhoneNumber != number)
                {
                    contact.Add(detail);
                }
            }
            additionalPhoneCursor.Close();
        }

        /// <summary>
        /// Turns each IM row into a detail chosen by PROTOCOL. The Skype protocol gives a Skype
        /// detail. Any other built-in protocol gives an Other detail whose Comment joins the
        /// protocol label and the type label with a dash. -1, the platform's custom protocol value,
        /// falls through to a name check on CUSTOM_PROTOCOL.
        /// </summary>
        private static void GetIMAccountsForContact(OzContact contact, long rawContactID)
        {
            var imCursor = GetContactData(ContactsContract.CommonDataKinds.Im.ContentItemType, rawContactID, null);
            if (imCursor == null)
            {
                return;
            }
            // These readers loop with MoveToFirst and do-while, so the empty cursor has to be
            // closed and returned here, before the loop body reads a row.
            if (!imCursor.MoveToFirst())
            {
                imCursor.Close();
                return;
            }
            do
            {
                var imAddress = imCursor.GetString(imCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Im.InterfaceConsts.Data1));
                int imType = imCursor.GetInt(imCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Im.InterfaceConsts.Data2));
                string customLabel = imCursor.GetString(imCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Im.InterfaceConsts.Data3));
                string imLabel = ContactsContract.CommonDataKinds.Im.GetTypeLabel(AndroidExecutionContext.Resources, (IMTypeDataKind)imType, customLabel);
                var protocolType = imCursor.GetInt(imCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Im.Protocol));
                // Only the built-in branch uses this label. Example: a built-in protocol labelled
                // "P" and a type labelled "Home" give the Comment "P-Home".
                var protocolLabel = ContactsContract.CommonDataKinds.Im.GetProtocolLabel(AndroidExecutionContext.Resources, (IMProtocolDataKind)protocolType, customLabel);

                if (protocolType == (int)IMProtocolDataKind.Skype)
                {
                    var detail = new OzContactDetail_SkypeName()
                    {
                        Comment = imLabel,
                        DataValue = imAddress
                    };
                    contact.Add(detail);
                }
                else if (protocolType != -1)
                {
                    var detail = new OzContactDetail_Other()
                    {
                        DataValue = imAddress,
                        Comment = protocolLabel + "-" + imLabel
                    };
                    contact.Add(detail);
                }
                else
                {
                    var customProtocol = imCursor.GetString(imCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Im.CustomProtocol)) ?? "";

                    OzContactDetail_Other detail;
                    // A custom-protocol row without CUSTOM_PROTOCOL is read as an empty
                    // string.
                    if (customProtocol.ToLower().Contains("facebook"))
                    {
                        // The custom name is matched by substring after lower-casing, tested in
                        // the order Facebook, LinkedIn, Twitter, so a name containing two of them
                        // takes the first. Example: "Facebook Messenger" becomes a Facebook
                        // detail.
                        var facebookDetail = new OzContactDetail_Facebook()
                        {
                            DataValue = imAddress,
                            Comment = imLabel
                        };
                        contact.Add(facebookDetail);
                    }
                    else if (customProtocol.ToLower().Contains("linkedin"))
                    {
                        // The push side writes these services with the custom names "Facebook",
                        // "Linkedin" and "Twitter", and these lower-case checks read each one back
                        // as the same detail type.
                        var facebookDetail = new OzContactDetail_Linkedin()
                        {
                            DataValue = imAddress,
                            Comment = imLabel
                        };
                        contact.Add(facebookDetail);
                    }
                    else if (customProtocol.ToLower().Contains("twitter"))
                    {
                        var facebookDetail = new OzContactDetail_Twitter()
                        {
                            DataValue = imAddress,
                            Comment = imLabel
                        };
                        contact.Add(facebookDetail);
                    }
                    else
                    {
                        // Any other custom name keeps its own text. Example: custom protocol
                        // "Chat" with type label "Home" gives the Comment "Chat-Home".
                        detail = new OzContactDetail_Other()
                        {
                            DataValue = imAddress,
                            Comment = customProtocol + "-" + imLabel
                        };
                        contact.Add(detail);
                    }
                }
            } while (imCursor.MoveToNext());
            imCursor.Close();
        }

        /// <summary>
        /// Adds each website row's DATA1 as a webpage detail with no Comment. Type and label are
        /// not read.
        /// </summary>
        private static void GetWebPagesForContact(OzContact contact, long rawContactID)
        {
            var webpageCursor = GetContactData(ContactsContract.CommonDataKinds.Website.ContentItemType, rawContactID);
            if (webpageCursor == null)
            {
                return;
            }
            if (!webpageCursor.MoveToFirst())
            {
                webpageCursor.Close();
                return;
            }
            do
            {
                var webpage = webpageCursor.GetString(webpageCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Website.InterfaceConsts.Data1));
                var detail = new OzContactDetail_Webpage()
                {
                    DataValue = webpage
                };
                contact.Add(detail);
            } while (webpageCursor.MoveToNext());

            webpageCursor.Close();
        }

        /// <summary>
        /// Each postal row yields five Other details in a fixed order: formatted address, country,
        /// city, postcode, street. All of them share the DATA2 value as Comment, and a part missing
        /// from the row arrives as a null DataValue. TryToPushContactDetail passes over Other
        /// details, so pushing an imported contact does not write these parts back.
        /// </summary>
        private static void GetAddressForContact(OzContact contact, long rawContactID)
        {
            var addressCursor = GetContactData(ContactsContract.CommonDataKinds.StructuredPostal.ContentItemType, rawContactID, null);
            if (addressCursor == null)
            {
                return;
            }
            // Closes the cursor and returns early when there is no address.
            if (!addressCursor.MoveToFirst())
            {
                addressCursor.Close();
                return;
            }
            do
            {
                // DATA2 is the postal type column. It is used as read, as Comment text, and is not
                // turned into a label as it is for emails and phones.
                var customLabel = addressCursor.GetString(addressCursor.GetColumnIndex(ContactsContract.CommonDataKinds.StructuredPostal.InterfaceConsts.Data2));
                var formatted = addressCursor.GetString(addressCursor.GetColumnIndex(ContactsContract.CommonDataKinds.StructuredPostal.InterfaceConsts.Data1));
                var country = addressCursor.GetString(addressCursor.GetColumnIndex(ContactsContract.CommonDataKinds.StructuredPostal.InterfaceConsts.Data10));
                var city = addressCursor.GetString(addressCursor.GetColumnIndex(ContactsContract.CommonDataKinds.StructuredPostal.InterfaceConsts.Data7));
                var postalCode = addressCursor.GetString(addressCursor.GetColumnIndex(ContactsContract.CommonDataKinds.StructuredPostal.InterfaceConsts.Data9));
                var street = addressCursor.GetString(addressCursor.GetColumnIndex(ContactsContract.CommonDataKinds.StructuredPostal.InterfaceConsts.Data4));

                var detail = new OzContactDetail_Other()
                {
                    Comment = customLabel,
                    DataValue = formatted
                };

                contact.Add(detail);
                detail = new OzContactDetail_Other()
                {
                    Comment = customLabel,
                    DataValue = country
                };
                contact.Add(detail);
                detail = new OzContactDetail_Other()
                {
                    Comment = customLabel,
                    DataValue = city
                };
                contact.Add(detail);
                detail = new OzContactDetail_Other()
                {
                    Comment = customLabel,
                    DataValue = postalCode
                };
                contact.Add(detail);
                detail = new OzContactDetail_Other()
                {
                    Comment = customLabel,
                    DataValue = street
                };
                contact.Add(detail);

            } while (addressCursor.MoveToNext());
            addressCursor.Close();
        }

        /// <summary>
        /// Reads PHOTO_FILE_ID from the first photo row and opens the full-size display photo it
        /// points to. The image is written as PNG to Content/&lt;contact ID&gt;.png under
        /// OzFileManager.DataDir, and PicturePath gets the relative path only after the write.
        /// Example: a contact with ID "abc" gets "Content/abc.png". Any open, decode or write
        /// exception is swallowed and leaves PicturePath unchanged.
        /// </summary>
        private static void GetImageForContact(OzContact contact, long rawContactID)
        {
            string[] projection = { ContactsContract.CommonDataKinds.Photo.PhotoFileId, ContactsContract.Data.InterfaceConsts.RawContactId, ContactsContract.Data.InterfaceConsts.Mimetype };
            var imageCursor = GetContactData(ContactsContract.CommonDataKinds.Photo.ContentItemType, rawContactID, projection);
            if (imageCursor == null)
            {
                return;
            }
            if (!imageCursor.MoveToFirst())
            {
                imageCursor.Close();
                return;
            }
            var photoFileId = imageCursor.GetLong(imageCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Photo.PhotoFileId));
            var photoUri = ContentUris.WithAppendedId(ContactsContract.DisplayPhoto.ContentUri, photoFileId);
            try
            {
                var photo = BitmapFactory.DecodeStream(AndroidExecutionContext.ContentResolver.OpenAssetFileDescriptor(photoUri, "r").CreateInputStream());
                // The stored path is relative to DataDir. AddImageToContact combines it with
                // DataDir again when the contact is pushed.
                var relativePath = Path.Combine("Content", contact.ID + ".png");
                var fullPath = Path.Combine(OzFileManager.DataDir, relativePath);
                var stream = File.Create(fullPath);
                if (stream == null || !stream.CanWrite)
                {
                    return;
                }
                // For PNG the quality argument is only a hint, since the format is lossless.
                photo.Compress(Bitmap.CompressFormat.Png, 100, stream);
                stream.Close();
                contact.PicturePath = relativePath;
            }
            catch (Exception e)
            {
            }

            imageCursor.Close();
        }

        /// <summary>
        /// Adds one Other detail per identity row, with Comment "Identity", Name set to the
        /// namespace from DATA2, and DataValue "namespace:identity". Example: namespace N and
        /// identity X give "N:X". Rows written by AddOzekiIdentity appear here with
        /// IdentityNamespace as the namespace.
        /// </summary>
        private static void GetIdentityForContact(OzContact contact, long rawContactID)
        {
            string[] projection = { ContactsContract.CommonDataKinds.Identity.InterfaceConsts.Data1, ContactsContract.CommonDataKinds.Identity.InterfaceConsts.Data2, ContactsContract.Data.InterfaceConsts.RawContactId, ContactsContract.Data.InterfaceConsts.Mimetype };
            var identityCursor = GetContactData(ContactsContract.CommonDataKinds.Identity.ContentItemType, rawContactID, projection);
            if (identityCursor == null)
            {
                return;
            }
            if (!identityCursor.MoveToFirst())
            {
                identityCursor.Close();
                return;
            }
            do
            {
                var ns = identityCursor.GetString(identityCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Identity.InterfaceConsts.Data2));
                var value = identityCursor.GetString(identityCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Identity.InterfaceConsts.Data1));

                var detail = new OzContactDetail_Other()
                {
                    Comment = "Identity",
                    Name = ns,
                    DataValue = ns + ":" + value
                };
                contact.Add(detail);
            } while (identityCursor.MoveToNext());

            identityCursor.Close();
        }

        /// <summary>
        /// First collects the GROUP_ROW_ID of every membership row, then queries the groups summary
        /// once per ID. A group is kept only if it is visible and its summary count is nonzero.
        /// Each kept group becomes a group detail named by its title, and the first kept one also
        /// becomes contact.Group unless Group is already set.
        /// </summary>
        private static void GetGroupMembershipForContact(OzContact contact, long rawContactID)
        {
            var memberhsipCursor = GetContactData(ContactsContract.CommonDataKinds.GroupMembership.ContentItemType, rawContactID);
            var groupIDs = new List<long>();
            if (memberhsipCursor == null)
            {
                return;
            }

            if (!memberhsipCursor.MoveToFirst())
            {
                memberhsipCursor.Close();
                return;
            }

            do
            {
                var groupID = memberhsipCursor.GetLong(memberhsipCursor.GetColumnIndex(ContactsContract.CommonDataKinds.GroupMembership.GroupRowId));
                groupIDs.Add(groupID);
            } while (memberhsipCursor.MoveToNext());
            memberhsipCursor.Close();

            // Defensive check: the cursor had at least one row, so this list holds at least one ID
            // by this point.
            if (groupIDs.Count == 0)
            {
                return;
            }

            var projection = new[] { ContactsContract.Groups.InterfaceConsts.Id, ContactsContract.Groups.InterfaceConsts.GroupVisible, ContactsContract.Groups.InterfaceConsts.Title, ContactsContract.Groups.InterfaceConsts.SummaryCount };
            var contentResolver = AndroidExecutionContext.ContentResolver;

            foreach (var groupID in groupIDs)
            {
                var selection = string.Format("{0} = '{1}' AND {2} = '{3}'", ContactsContract.Groups.InterfaceConsts.Id, groupID, ContactsContract.Groups.InterfaceConsts.GroupVisible, 1);
                var name = string.Empty;
                // The same variable now holds a new cursor for each group. Every path through the
                // loop body closes it, before continue or at the end.
                memberhsipCursor = contentResolver.Query(ContactsContract.Groups.ContentSummaryUri, projection, selection, null, null);
                if (!memberhsipCursor.MoveToFirst())
                {
                    memberhsipCursor.Close();
                    continue;
                }

                // SummaryCount is how many contacts the provider counts in the group. Groups with
                // a count of zero are skipped.
                if (memberhsipCursor.GetLong(memberhsipCursor.GetColumnIndex(ContactsContract.Groups.InterfaceConsts.SummaryCount)) == 0)
                {
                    memberhsipCursor.Close();
                    continue;
                }

                name = memberhsipCursor.GetString(memberhsipCursor.GetColumnIndex(ContactsContract.Groups.InterfaceConsts.Title));

                var detail = new OzContactDetail_Group()
                {
                    DataValue = name,
                    Name = name
                };

                if (string.IsNullOrEmpty(contact.Group))
                {
                    contact.Group = name;
                }

                contact.Add(detail);
                memberhsipCursor.Close();
            }
        }

        /// <summary>
        /// Adds each note row's DATA1 as a description detail. A null cursor leaves the contact
        /// unchanged.
        /// </summary>
        private static void GetNotesForContact(OzContact contact, long rawContactID)
        {
            var noteCursor = GetContactData(ContactsContract.CommonDataKinds.Note.ContentItemType, rawContactID, null);
            if (noteCursor == null)
            {
                return;
            }
            while (noteCursor.MoveToNext())
            {
                var note = noteCursor.GetString(noteCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Note.InterfaceConsts.Data1));
                var detail = new OzContactDetail_Description()
                {
                    DataValue = note
                };
                contact.Add(detail);
            }
            noteCursor.Close();
        }

        /// <summary>
        /// Imports the whole address book on the first call and when forceRefresh is set; otherwise
        /// gives the cached contacts.
        /// </summary>
        public static ICollection<OzContact> GetContacts(bool forceRefresh = false)
        {
            // Runs synchronously on the calling thread. A first call or a forced refresh issues
            // several queries for every raw contact on the device.
            Init(forceRefresh);
            // Values come from whichever dictionary Init left in place. It holds only contacts for
            // which ImportContact returned non-null.
            return _contacts.Values;
        }

        /// <summary>
        /// Builds a text listing: the URI, then for every row each column as "name: value", with
        /// rows separated by a dashed line. Blobs print as "Blob " plus the array object's text,
        /// null columns as "null", and every other type through GetString. With no cursor given, it
        /// queries all columns of the URI with no filter. A table with no rows gives just the URI
        /// and two newlines.
        /// </summary>
        public static string DumpTableContent(Uri uri, ICursor cursor = null)
        {
            if (cursor == null)
            {
                cursor = AndroidExecutionContext.ContentResolver.Query(uri, null, null, null, null);
            }

            var result = uri + "\n\n";
            if (cursor.MoveToFirst())
            {
                do
                {
                    foreach (var columnName in cursor.GetColumnNames())
                    {
                        var index = cursor.GetColumnIndex(columnName);
                        var type = cursor.GetType(index);
                        var value = "";
                        switch (type)
                        {
                            case global::Android.Database.FieldType.Blob:
                                var blob = cursor.GetBlob(index);
                                // Concatenating a byte array uses its type name, not its contents,
                                // so this shows only that a blob is there.
                                value += "Blob " + blob;
                                break;
                            case global::Android.Database.FieldType.Null:
                                value = "null";
                                break;
                            default:
                                value = cursor.GetString(index);
                                break;
                        }
                        result += columnName + ": " + value + "\n";
                    }

                    result += "\n\n" + "--------------------------------------" + "\n\n";
                } while (cursor.MoveToNext());
            }

            // Leaves the cursor on its first row so a caller's own cursor can be read again from
            // the start. It is not closed here.
            cursor.MoveToFirst();
            return result;
        }

        /// <summary>
        /// Reads every row of a table into a map from row key to that row's column map. The key is
        /// the entryIDKey column's integer value when that column exists, and otherwise a counter
        /// starting at 0. Example: with entryIDKey "_id", rows with _id 5 and 9 get keys 5 and 9,
        /// and with a name that is not a column they get 0 and 1. Dictionary.Add throws on a
        /// repeated key.
        /// </summary>
        public static Dictionary<long, Dictionary<string, OzAndroidDatabaseValue>> DumpTableValues(Uri uri, string entryIDKey)
        {
            var currentIndex = 0;
            var result = new Dictionary<long, Dictionary<string, OzAndroidDatabaseValue>>();
            var cursor = AndroidExecutionContext.ContentResolver.Query(uri, null, null, null, null);
            if (cursor.MoveToFirst())
            {
                do
                {
                    var dict = new Dictionary<string, OzAndroidDatabaseValue>();
                    // -1 means no key column was found in this row. A key column whose value is
                    // itself -1 is treated the same way and gets the next counter value.
                    int id = -1;
                    foreach (var columnName in cursor.GetColumnNames())
                    {
                        var index = cursor.GetColumnIndex(columnName);
                        var type = cursor.GetType(index);
                        // Types not handled by the switch keep "" as their value.
                        object value = "";
                        switch (type)
                        {
                            case global::Android.Database.FieldType.Blob:
                                value = cursor.GetBlob(index);
                                break;
                            case global::Android.Database.FieldType.Null:
                                value = "null";
                                break;
                            case global::Android.Database.FieldType.Float:
                                value = cursor.GetFloat(index);
                                break;
                            case global::Android.Database.FieldType.Integer:
                                value = cursor.GetInt(index);
                                break;
                            case global::Android.Database.FieldType.String:
                                value = cursor.GetString(index);
                                break;
                        }
                        // The FieldType is kept beside the value, so a caller can tell a null
                        // column, stored as the text "null", from a real string.
                        dict.Add(columnName, new OzAndroidDatabaseValue(value, type));
                        if (columnName == entryIDKey)
                        {
                            id = cursor.GetInt(index);
                        }
                    }
                    if (id == -1)
                    {
                        result.Add(currentIndex++, dict);
                    }
                    else
                    {
                        result.Add(id, dict);
                    }
                } while (cursor.MoveToNext());
            }
            cursor.Close();
            return result;
        }

        /// <summary>
        /// Written into DATA2 of the identity row of every contact this class pushes. It is the
        /// filter that separates managed contacts from the rest of the address book. Changing it
        /// hides contacts pushed under the old value from lookup and removal.
        /// </summary>
        public static readonly string IdentityNamespace = "Ozeki";

        #region PUBLIC METHODS
        /// <summary>
        /// Runs the full import into a new dictionary and assigns it only when complete, so readers
        /// see either the old cache or the new one. _inited is set after the assignment, so if
        /// ImportContacts throws the flag stays as it was and the next call tries again.
        /// </summary>
        private static void Init(bool forceInit = false)
        {
            if (_inited && !forceInit)
            {
                return;
            }
            _contacts = ImportContacts();
            _inited = true;
        }

        /// <summary>
        /// Builds one contact from a raw contact ID, or returns null when GetBaseContactInfo finds
        /// no visible row. The readers then add details in this fixed order, which is also their
        /// order inside the contact. The photo step comes last and names its file after contact.ID.
        /// </summary>
        public static OzContact ImportContact(long rawContactID)
        {
            var contact = GetBaseContactInfo(rawContactID);
            if (contact == null)
            {
                return null;
            }

            GetAdditionalPhoneNumbersForContact(contact, rawContactID);
            GetEmailAddressesForContact(contact, rawContactID);
            GetNotesForContact(contact, rawContactID);
            GetGroupMembershipForContact(contact, rawContactID);
            GetIMAccountsForContact(contact, rawContactID);
            GetAddressForContact(contact, rawContactID);
            GetWebPagesForContact(contact, rawContactID);
            GetIdentityForContact(contact, rawContactID);
            GetImageForContact(contact, rawContactID);

            return contact;
        }

        /// <summary>
        /// Returns a new dictionary keyed by raw contact ID, leaving out IDs that ImportContact
        /// rejects. It does not use or change the cache, so every call queries the provider again.
        /// </summary>
        public static ConcurrentDictionary<long, OzContact> ImportContacts()
        {
            var result = new ConcurrentDictionary<long, OzContact>();
            var rawContacts = GetRawContacts();
            foreach (var id in rawContacts)
            {
                var contact = ImportContact(id);
                if (contact == null)
                {
                    continue;
                }

                // Raw contact _id values are the table's row IDs, so no two entries collide and
                // TryAdd keeps every imported contact.
                result.TryAdd(id, contact);
            }

            return result;
        }

        /// <summary>
        /// Returns the ID of a visible group with exactly this title, creating one when none
        /// exists. Among matches it prefers a group with a nonzero summary count, and if several
        /// qualify the last row read wins. Example: two visible "Work" groups with counts 0 and 3
        /// give the ID of the one with 3. CreateGroup returns -1 on failure, so callers must check
        /// for -1.
        /// </summary>
        private static long GetGroupIdByName(string groupTitle)
        {
            var contentResolver = AndroidExecutionContext.ContentResolver;
            var projection = new string[] { ContactsContract.Groups.InterfaceConsts.Id, ContactsContract.Groups.InterfaceConsts.Title, ContactsContract.Groups.InterfaceConsts.GroupVisible,
                ContactsContract.Groups.InterfaceConsts.SummaryCount};
            // Title and visibility are bound as arguments, so a title containing quotes is matched
            // literally.
            var selection = string.Format("{0} = ? AND {1} = ?", ContactsContract.Groups.InterfaceConsts.GroupVisible, ContactsContract.Groups.InterfaceConsts.Title);
            var selectionArgs = new[] { "1", groupTitle };
            var cursor = contentResolver.Query(ContactsContract.Groups.ContentSummaryUri, projection, selection, selectionArgs, null);

            long result = -1;
            while (cursor.MoveToNext())
            {
                if (cursor.GetLong(cursor.GetColumnIndex(ContactsContract.Groups.InterfaceConsts.SummaryCount)) != 0)
                {
                    result = cursor.GetLong(cursor.GetColumnIndex(ContactsContract.Groups.InterfaceConsts.Id));
                }
            }
            if (result != -1)
            {
                cursor.Close();
                return result;
            }

            // All matches had a zero count. The first row is reused so an existing empty group is
            // taken instead of creating another group with the same title.
            if (cursor.MoveToFirst())
            {
                result = cursor.GetLong(cursor.GetColumnIndex(ContactsContract.Groups.InterfaceConsts.Id));
            }
            cursor.Close();

            if (result == -1)
            {
                return CreateGroup(groupTitle);
            }
            return result;
        }

        /// <summary>
        /// Finds the raw contact that owns an identity row with DATA1 equal to identityID and DATA2
        /// equal to IdentityNamespace, or returns -1. A null identityID is searched as the empty
        /// string. With several matches the first row the provider returns wins.
        /// </summary>
        private static long GetRawContactID(string identityID)
        {
            var projection = new string[] { ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.Data.InterfaceConsts.Data1, ContactsContract.Data.InterfaceConsts.Data2, ContactsContract.Data.InterfaceConsts.RawContactId };
            var selection = string.Format("{0} = ? AND {1} = ? AND {2} = ?", ContactsContract.Data.InterfaceConsts.Data2, ContactsContract.Data.InterfaceConsts.Data1, ContactsContract.Data.InterfaceConsts.Mimetype);
            var selectionArgs = new[] { IdentityNamespace, identityID ?? "", ContactsContract.CommonDataKinds.Identity.ContentItemType };
            var cursor = AndroidExecutionContext.ContentResolver.Query(ContactsContract.Data.ContentUri, projection, selection, selectionArgs, null);
            if (cursor.MoveToFirst())
            {
                var columnIndex = cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.RawContactId);
                return cursor.GetLong(columnIndex);
            }
            cursor.Close();
            return -1;
        }

        /// <summary>
        /// Lists DATA1 of every identity row in IdentityNamespace, one entry per row. An identity
        /// present on two contacts therefore appears twice.
        /// </summary>
        public static List<string> LocateAllManagedContacts()
        {
            var result = new List<string>();
            var projection = new string[] { ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.Data.InterfaceConsts.Data1, ContactsContract.Data.InterfaceConsts.Data2 };
            var selection = string.Format("{0} = '{1}' AND {2} = '{3}'", ContactsContract.Data.InterfaceConsts.Data2, IdentityNamespace, ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.Identity.ContentItemType);
            var cursor = AndroidExecutionContext.ContentResolver.Query(ContactsContract.Data.ContentUri, projection, selection, null, null);
            while (cursor.MoveToNext())
            {
                result.Add(cursor.GetString(cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.Data1)));
            }
            cursor.Close();
            return result;
        }

        /// <summary>
        /// Creates a device contact from an OzContact and returns true only if every step succeeds.
        /// It writes the raw contact and names, then the identity row, then each detail in the
        /// order Select().Query() yields, stopping at the first failure, then the picture. Rows
        /// inserted before a failing step stay on the device. The cache is not updated.
        /// </summary>
        public static bool PushContact(OzContact contact)
        {
            // contact.ID is the identity key, so pushing an ID that already exists returns false
            // without writing. RefreshManagedContactOnDevice removes the old contact first to get
            // past this check.
            if (GetRawContactID(contact.ID) != -1)
            {
                return false;
            }
            var rawContactID = CreateBaseContactEntries(contact.ID, contact.Name);
            if (rawContactID == -1)
            {
                return false;
            }

            var success = true;
            // The identity goes in before any detail, so even a partly pushed contact can be found
            // and removed by its ID.
            success = AddOzekiIdentity(rawContactID, contact.ID) != null;
            if (!success)
            {
                return success;
            }

            foreach (var detail in contact.Select().Query())
            {
                success = TryToPushContactDetail(rawContactID, detail);
                if (!success)
                {
                    return success;
                }
            }

            ParseAdrressFromDetails(rawContactID, contact.GetItems());

            // A contact without a picture path skips the picture. A missing or unreadable picture
            // file gives null, so such a contact comes back as not pushed.
            success = success && (string.IsNullOrEmpty(contact.PicturePath) || AddImageToContact(rawContactID, contact.PicturePath) != null);
            return success;
        }

        /// <summary>
        /// Writes one detail as its matching Data row. The test uses the exact runtime type, so
        /// subclasses of these types and all other types return false. Other details have no row
        /// of their own and are passed over.
        /// </summary>
        private static bool TryToPushContactDetail(long rawContactID, OzContactDetail detail)
        {
            var type = detail.GetType();
            if (type == typeof(OzContactDetail_PhoneNumber))
            {
                var phoneDetail = detail as OzContactDetail_PhoneNumber;
                return AddPhoneNumberToContact(rawContactID, phoneDetail.DataValue) != null;
            }
            else if (type == typeof(OzContactDetail_EmailAddress))
            {
                var emailDetail = detail as OzContactDetail_EmailAddress;
                return AddEmailToContact(rawContactID, emailDetail.DataValue) != null;
            }
            else if (type == typeof(OzContactDetail_Group))
            {
                var groupDetail = detail as OzContactDetail_Group;
                // The title is resolved to a group ID, and the group is created if missing. A -1
                // from failed creation makes this detail fail, which stops the push.
                var groupID = GetGroupIdByName(groupDetail.DataValue);
                return (groupID != -1) && AssignContactToGroup(rawContactID, groupID);
            }
            else if (type == typeof(OzContactDetail_SkypeName))
            {
                var skypeDetail = detail as OzContactDetail_SkypeName;
                return AddImAccountToContact(rawContactID, skypeDetail.DataValue, IMProtocolDataKind.Skype) != null;
            }
            else if (type == typeof(OzContactDetail_Twitter))
            {
                var twitterDetail = detail as OzContactDetail_Twitter;
                // The custom protocol name is stored in CUSTOM_PROTOCOL. GetIMAccountsForContact
                // matches it by lower-cased substring when reading back.
                return AddImAccountToContact(rawContactID, twitterDetail.DataValue, IMProtocolDataKind.Custom, "Twitter") != null;
            }
            else if (type == typeof(OzContactDetail_Facebook))
            {
                var fbDetail = detail as OzContactDetail_Facebook;
                return AddImAccountToContact(rawContactID, fbDetail.DataValue, IMProtocolDataKind.Custom, "Facebook") != null;
            }
            else if (type == typeof(OzContactDetail_Linkedin))
            {
                var liDetail = detail as OzContactDetail_Linkedin;
                return AddImAccountToContact(rawContactID, liDetail.DataValue, IMProtocolDataKind.Custom, "Linkedin") != null;
            }
            else if (type == typeof(OzContactDetail_Description))
            {
                var noteDetail = detail as OzContactDetail_Description;
                return AddNoteToContact(rawContactID, noteDetail.DataValue) != null;
            }
            else if (type == typeof(OzContactDetail_Webpage))
            {
                var webpageDetail = detail as OzContactDetail_Webpage;
                return AddWebPageToContact(rawContactID, webpageDetail.DataValue) != null;
            }
            else if (type == typeof(OzContactDetail_Other))
            {
                // The identity is written by AddOzekiIdentity and the address parts are left to
                // ParseAdrressFromDetails.
                return true;
            }

            return false;
        }

        /// <summary>
        /// DATA2 gets the default "0" and no label is written, so the number's type is not taken
        /// from the detail.
        /// </summary>
        private static Uri AddPhoneNumberToContact(long rawContactID, string phoneNumber)
        {
            return AddDatatoContact(rawContactID, phoneNumber, ContactsContract.CommonDataKinds.Phone.ContentItemType);
        }

        /// <summary>
        /// Writes a postal row from its parts. DATA1 is an empty string and DATA2 is left unset,
        /// and the named parts go in through the column map. Example: city "X" lands in
        /// StructuredPostal's City column.
        /// </summary>
        private static Uri AddAddressToContact(long rawContactID, string country, string postcode, string state, string city, string street)
        {
            var additionalData = new Dictionary<string, string>();
            additionalData.Add(ContactsContract.CommonDataKinds.StructuredPostal.Country, country);
            additionalData.Add(ContactsContract.CommonDataKinds.StructuredPostal.Region, state);
            additionalData.Add(ContactsContract.CommonDataKinds.StructuredPostal.City, city);
            additionalData.Add(ContactsContract.CommonDataKinds.StructuredPostal.Postcode, postcode);
            additionalData.Add(ContactsContract.CommonDataKinds.StructuredPostal.Street, street);
            return AddDatatoContact(rawContactID, "", ContactsContract.CommonDataKinds.StructuredPostal.ContentItemType, additionalData, null);
        }

        private static Uri AddWebPageToContact(long rawContactID, string address)
        {
            return AddDatatoContact(rawContactID, address, ContactsContract.CommonDataKinds.Website.ContentItemType);
        }

        private static Uri AddNoteToContact(long rawContactID, string note)
        {
            // Passes null for DATA2, so the note row has only DATA1 set besides its MIME type and
            // raw contact ID.
            return AddDatatoContact(rawContactID, note, ContactsContract.CommonDataKinds.Note.ContentItemType, null, null);
        }

        /// <summary>
        /// PROTOCOL is stored as the enum's integer value in text form. CUSTOM_PROTOCOL is added
        /// only for the custom kind with a non-empty name, and DATA2 gets the default "0".
        /// </summary>
        private static Uri AddImAccountToContact(long rawContactID, string address, IMProtocolDataKind kind, string customProtocol = "")
        {
            var additionalData = new Dictionary<string, string>();
            additionalData.Add(ContactsContract.CommonDataKinds.Im.Protocol, ((int)kind).ToString());
            if (kind == IMProtocolDataKind.Custom && !string.IsNullOrEmpty(customProtocol))
            {
                additionalData.Add(ContactsContract.CommonDataKinds.Im.CustomProtocol, customProtocol);
            }
            return AddDatatoContact(rawContactID, address, ContactsContract.CommonDataKinds.Im.ContentItemType, additionalData);
        }

        private static Uri AddEmailToContact(long rawContactID, string email)
        {
            return AddDatatoContact(rawContactID, email, ContactsContract.CommonDataKinds.Email.ContentItemType);
        }

        /// <summary>
        /// Inserts a raw contact and its two name rows, then returns the new raw contact ID, or -1
        /// if anything throws. DISPLAY_NAME_PRIMARY on the raw contact gets the identity, while
        /// both Data rows get displayName. A failed name insert does not fail this method, since
        /// AddDatatoContact returns null instead of throwing.
        /// </summary>
        private static long CreateBaseContactEntries(string identity, string displayName)
        {
            Uri displayNameUri = null;
            Uri nameUri = null;
            var contentResolver = AndroidExecutionContext.ContentResolver;
            try
            {
                ContentValues insertValues = new ContentValues();
                insertValues.Put(ContactsContract.RawContacts.InterfaceConsts.DisplayNamePrimary, identity);
                // The new raw contact ID is the trailing number of the URI the insert returns.
                var rawContactID = ContentUris.ParseId(contentResolver.Insert(ContactsContract.RawContacts.ContentUri, insertValues));
                contentResolver.NotifyChange(ContactsContract.RawContacts.ContentUri, null);
                displayNameUri = AddDatatoContact(rawContactID, displayName, ContactsContract.Data.ContentType, null, null);
                nameUri = AddDatatoContact(rawContactID, displayName, ContactsContract.CommonDataKinds.StructuredName.ContentItemType, null, null);
                return rawContactID;
            }
            catch (Exception e)
            {
                if (displayNameUri != null)
                {
                    contentResolver.Delete(displayNameUri, null, null);
                }
                if (nameUri != null)
                {
                    contentResolver.Delete(nameUri, null, null);
                }
                return -1;
            }
        }

        /// <summary>
        /// Writes a membership row with the group ID as text in DATA1, the GROUP_ROW_ID column that
        /// GetGroupMembershipForContact reads back. True when the insert returned a URI.
        /// </summary>
        private static bool AssignContactToGroup(long rawContactID, long groupID)
        {
            return AddDatatoContact(rawContactID, groupID + "", ContactsContract.CommonDataKinds.GroupMembership.ContentItemType, null, null) != null;
        }

        /// <summary>
        /// Inserts a visible group with this title and returns its new ID, or -1 when the insert or
        /// the ID parse throws.
        /// </summary>
        private static long CreateGroup(string title)
        {
            try
            {
                var contentResolver = AndroidExecutionContext.ContentResolver;
                var contentValues = new ContentValues();
                contentValues.Put(ContactsContract.Groups.InterfaceConsts.Title, title);
                contentValues.Put(ContactsContract.Groups.InterfaceConsts.GroupVisible, 1);
                var uri = contentResolver.Insert(ContactsContract.Groups.ContentUri, contentValues);

                AndroidExecutionContext.ContentResolver.NotifyChange(ContactsContract.Groups.ContentUri, null);

                return ContentUris.ParseId(uri);
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Writes the row that marks a contact as managed, with the identity in DATA1 and
        /// IdentityNamespace in DATA2. GetRawContactID and LocateAllManagedContacts search for
        /// exactly this pair.
        /// </summary>
        private static Uri AddOzekiIdentity(long rawcontactID, string identity)
        {
            return AddDatatoContact(rawcontactID, identity, ContactsContract.CommonDataKinds.Identity.ContentItemType, null, IdentityNamespace);
        }

        /// <summary>
        /// Reads a picture file and attaches it to the contact. The existence check uses
        /// OzFileManager, and the read resolves a relative path against DataDir. Returns null for an empty
        /// path, a missing file or a read error.
        /// </summary>
        private static Uri AddImageToContact(long rawcontactID, string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !OzFileManager.FileExists(path))
                {
                    return null;
                }
                // Path.Combine returns path unchanged when it is absolute, so only a relative
                // PicturePath, such as the one the photo reader stores, is read from DataDir.
                var bytes = File.ReadAllBytes(Path.Combine(OzFileManager.DataDir, path));
                return AddImageToContact(rawcontactID, bytes);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Inserts a photo row with the raw image bytes in DATA15, the photo column. Nothing is
        /// caught here, so an insert exception reaches the caller. The path overload turns such an
        /// exception into null, and an empty array is inserted as it is.
        /// </summary>
        private static Uri AddImageToContact(long rawcontactID, byte[] image)
        {
            var imgValues = new ContentValues();
            imgValues.Put(ContactsContract.Data.InterfaceConsts.Data15, image);
            imgValues.Put(ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.Photo.ContentItemType);
            imgValues.Put(ContactsContract.Data.InterfaceConsts.RawContactId, rawcontactID);
            var uri = AndroidExecutionContext.ContentResolver.Insert(ContactsContract.Data.ContentUri, imgValues);

            AndroidExecutionContext.ContentResolver.NotifyChange(ContactsContract.Data.ContentUri, null);
            return uri;
        }

        /// <summary>
        /// Replaces a managed contact by deleting the raw contact that holds its identity, then
        /// pushing it again. Returns false without pushing when no managed contact has this ID, or
        /// when the delete does not report exactly one row. So it only refreshes contacts that were
        /// pushed before.
        /// </summary>
        public static bool RefreshManagedContactOnDevice(OzContact contact)
        {
            if (RemoveContactByIdentityID(contact.ID) == false)
            {
                return false;
            }

            return PushContact(contact);
        }

        /// <summary>
        /// Creates a sample managed contact under the given identity, with fixed sample values for
        /// every kind of detail this class writes. This includes a group that GetGroupIdByName
        /// creates if missing and a photo from the app asset Resources/testimage.png. Does nothing
        /// if the identity already exists, and the result of each insert is ignored.
        /// </summary>
        public static void AddTestContact(string identity)
        {
            if (GetRawContactID(identity) != -1)
            {
                return;
            }
            var rawcontactID = CreateBaseContactEntries(identity, "TESZTCONTACT");

            AddOzekiIdentity(rawcontactID, identity);

            AddPhoneNumberToContact(rawcontactID, "123456789");
            AddPhoneNumberToContact(rawcontactID, "987654321");
            AddEmailToContact(rawcontactID, "asd@test.com");
            AddNoteToContact(rawcontactID, "TESTNOTE");
            AddWebPageToContact(rawcontactID, "www.example.test.com");
            AddImAccountToContact(rawcontactID, "test_test", IMProtocolDataKind.Skype);
            AddImAccountToContact(rawcontactID, "test_test", IMProtocolDataKind.Custom, "Facebook");
            AddImAccountToContact(rawcontactID, "test_test", IMProtocolDataKind.Custom, "Linkedin");
            AddImAccountToContact(rawcontactID, "test_test", IMProtocolDataKind.Custom, "Twitter");
            var groupID1 = GetGroupIdByName("TestingGroup");
            AssignContactToGroup(rawcontactID, groupID1);
            AddAddressToContact(rawcontactID, "Uganda", "12345", "Bihar-Uganda", "UgandaCity", "Nagy Lajos King street 5");
            var bytes = new byte[0];
            // Scans the asset listing for the one file name. If it is absent, or reading it
            // throws, bytes stays the empty array.
            foreach (var file in AndroidExecutionContext.Assets.List("Resources"))
            {
                try
                {
                    if (file == "testimage.png")
                    {
                        var str = AndroidExecutionContext.Assets.Open("Resources/" + file);

                        using (var ms = new MemoryStream())
                        {
                            str.CopyTo(ms);
                            bytes = ms.ToArray();
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }
            AddImageToContact(rawcontactID, bytes);
        }

        /// <summary>
        /// Deletes one raw contact by _id after checking that it exists, and returns true only when
        /// the delete reports exactly one row. The selection uses Data's _ID constant, which is the
        /// same _id column name the raw contacts table uses.
        /// </summary>
        private static bool RemoveContactByRawID(long rawContactID)
        {
            var selection = string.Format("{0} = '{1}'", ContactsContract.Data.InterfaceConsts.Id, rawContactID);
            var contentResolver = AndroidExecutionContext.ContentResolver;
            var cursor = contentResolver.Query(ContactsContract.RawContacts.ContentUri, new[] { ContactsContract.RawContacts.InterfaceConsts.Id }, string.Format("{0} = '{1}'", ContactsContract.Data.InterfaceConsts.Id, rawContactID), null, null);
            if (cursor.MoveToFirst())
            {
                cursor.Close();
                return contentResolver.Delete(ContactsContract.RawContacts.ContentUri, selection, null) == 1;
            }

            cursor.Close();
            return false;
        }

        /// <summary>
        /// Resolves the identity to a raw contact with GetRawContactID and deletes it. Returns
        /// false when no managed contact has that identity, or when the delete does not remove
        /// exactly one row.
        /// </summary>
        public static bool RemoveContactByIdentityID(string identityID)
        {
            var rawContactID = GetRawContactID(identityID);
            if (rawContactID == -1)
            {
                return false;
            }
            return RemoveContactByRawID(rawContactID);
        }

        /// <summary>
        /// Deletes every contact listed by LocateAllManagedContacts, one identity at a time, and
        /// ignores each result. The cache is left as it is.
        /// </summary>
        public static void RemoveAllManagedContacts()
        {
            var identities = LocateAllManagedContacts();
            foreach (var managedIdentity in identities)
            {
                RemoveContactByIdentityID(managedIdentity);
            }
        }
        #endregion

    }
}
