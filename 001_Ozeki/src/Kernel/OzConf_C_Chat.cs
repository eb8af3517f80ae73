using System.ComponentModel;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The settings of a chat connection: the recipient of the messages it makes by itself (empty:
    /// no fixed recipient), and change notices for the settings shown on a form.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzConf_C_Chat")]
    public class OzConf_C_Chat : OzConf_C, INotifyPropertyChanged
    {
        [DataMember]
        public string ToAddressOutgoing { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void CallOnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
