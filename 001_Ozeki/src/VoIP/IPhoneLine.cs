namespace Ozeki.VoIP
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Ozeki.Media;

    /// <summary>
    /// <para>Contains the properties and methods that are needed for managing the SIP phone client.</para>
    /// </summary>
    public interface IPhoneLine : ISIPClient, ISIPClientConfigurable
    {
        /// <summary>
        /// DoNotDisturb and AutoAnswer settings of the line.
        /// </summary>
        bool DoNotDisturb { get; set; }
        bool AutoAnswer { get; set; }
        
        IEnumerable<IPhoneCall> PhoneCalls { get; }

        /// <summary>
        /// Reports the new local endpoint when it changes.
        /// </summary>
        event EventHandler<VoIPEventArgs<IPEndPoint>> LocalEndPointChanged;

        IInstantMessageManager InstantMessaging { get;}

        /// <summary>
        /// Releases the line.
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// Creates phone lines, both registered ones and direct-IP ones.
    /// </summary>
    public interface IPhoneLineFactory
    {
        AbstractPhoneLine CreatePhoneLine(PhoneLineConfiguration config);

        AbstractPhoneLine CreateDirectIPPhoneLine(DirectIPPhoneLineConfig config);
    }
}
