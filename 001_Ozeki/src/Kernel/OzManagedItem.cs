using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An item that a manager keeps by its ID, and that tells when one of its shown values changes.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzManagedItem")]
    public class OzManagedItem : INotifyPropertyChanged
    {
        [DataMember]
        public string ID { get; set; } = Guid.NewGuid().ToString("N");

        public event PropertyChangedEventHandler PropertyChanged;

        protected void CallOnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The name given to a new item of the type when it is added without one.
        /// </summary>
        public virtual string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        /// <summary>
        /// Sets the item up once it was created or loaded; its manager calls it when it takes the item.
        /// </summary>
        protected virtual void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
        }

        internal void InitLoadedOrCreated(OzCreateAction createAction)
        {
            PerformInitLoadedOrCreated(createAction);
        }
    }
}
