using System.Linq;

namespace Ozeki.Droid
{
    /// <summary>
    /// Android group class.
    /// </summary>
    public class OzAndroidGroup
    {
        /// <summary>
        /// ID of the group.
        /// </summary>
        /// <value>The unique ID.</value>
        public string ID { get; private set; }

        /// <summary>
        /// Title of the group.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzAndroidGroup"/> class.
        /// </summary>
        public OzAndroidGroup()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzAndroidGroup"/> class.
        /// </summary>
        /// <param name="id">ID of the group.</param>
        /// <param name="title">Title of the group.</param>
        public OzAndroidGroup(string id, string title)
        {
            ID = id;
            Title = title;
        }

        /// <summary>
        /// Gets the group contacts.
        /// </summary>
        /// <returns>The group contacts.</returns>
        public System.Collections.Generic.List<Ozeki.OzContact> GetContacts()
        {
            try
            {
                // Filters by the group title, not by ID, so two groups that share a title return
                // the union of their contacts.
                return OzAndroidContactsManager.GetContacts().Where((item) => item.Group == Title).ToList();
            }
            catch (System.Exception)
            {
                // Any failure while reading the contacts yields an empty list rather than an
                // exception, so callers can't tell "no contacts" from "read failed".
                return new System.Collections.Generic.List<OzContact>();
            }
        }
    }
}
