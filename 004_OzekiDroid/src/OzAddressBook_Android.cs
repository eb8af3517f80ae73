using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Droid
{
    /// <summary>
    /// Gets the contacts from the Android phone local address book.
    /// </summary>
    [OzA_NiceTypeName("Android address book", ShortName = "Android")]
    [OzA_Description(Description = "Import your address book from an Android mobile phone. You can integrate your phonebook.")]
    [OzA_Icon("AddressBook_Android.png", Mini16x16 = "AddressBook_Android_Mini.png")]
    [KnownType(typeof(OzContact))]
    [OzA_FormHeader(DescriptionLabel = "Here you can connect to a mobile addressbook. Please put the name into the first column, the phone number into the second and optionally the e-mail address into the third.")]
    [DataContract(Name = "OzAddressBook_Android", Namespace = "Ozeki")]
    public class OzAddressBook_Android : OzAddressBook, IOzUpdateNotification
    {
        /// <summary>
        /// A refresh called by the engine if the addressbook is in autorefresh mode.
        /// </summary>
        public override bool IsRefreshable { get { return true; } }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public OzAddressBook_Android()
        {
            // "All" imports every contact without filtering by group.
            Group = "All";
        }

        /// <summary>
        /// The group of contacts to import.
        /// </summary>
        /// <value>The group.</value>
        [OzA_Form("Group", typeof(OzAndroidGroupComboBox), "Identification", 1001, Label = "Group")]
        [DataMember]
        public string Group { get; set; }

        private void Import(bool forceRefresh = false)
        {
            // The contacts are fetched once and then copied, so filtering below never changes the
            // manager's collection.
            System.Collections.Generic.ICollection<OzContact> allContacts = OzAndroidContactsManager.GetContacts(forceRefresh);
            System.Collections.Generic.List<OzContact> contacts = allContacts.ToList();
            // Any casing of "all" disables the filter; otherwise only contacts whose group equals
            // the title exactly are kept.
            if (Group.ToLower() != "all")
            {
                contacts.Clear();
                foreach (OzContact contact in allContacts)
                {
                    if (contact != null && (contact != null) && (contact.Group != null) && (contact.Group == Group))
                    {
                        contacts.Add(contact);
                    }
                }
            }
            // The book is cleared only after the contacts have been fetched, so an exception
            // thrown while fetching leaves the previous entries in place.
            Clear();
            foreach (OzContact item in contacts)
            {
                OzContactDialer dialer = new OzContactDialer(item);
                Add(dialer);
            }
            CallOnRefreshSuccess("Refresh Succeed.");
        }

        /// <summary>
        /// Called when the address book is refreshing.
        /// </summary>
        protected override void Refreshing()
        {
            Import(forceRefresh: true);
        }

        /// <summary>
        /// After deserialization the contacts are reloaded from the device, since the contact
        /// entries themselves are not data members.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            Import(forceRefresh: true);
        }

        /// <summary>
        /// Called when an item changed (removed, added, modified)
        /// </summary>
        /// <returns><c>true</c> if onUpdated called by the handler <c>false</c> otherwise.</returns>
        /// <param name="type">Type.</param>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            // Both loading and editing (for example a new group choice) re-import the contacts
            // with a forced refresh.
            if (type == OzUpdateEventType.Loaded || type == OzUpdateEventType.Modified)
            {
                Import(true);
            }
            return base.HandleOnUpdated(type);
        }
    }
}
