using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Microsoft.Win32;
using Ozeki.Common;


namespace Ozeki.VoIP
{
	/// <summary>
	/// Contains registration state information about a phone line. 
	/// </summary>
	public class RegInfo : INotifyPropertyChanged
	{
        /// <summary>
        /// Every setter below raises PropertyChanged on each assignment, even when the value does
        /// not change.
        /// </summary>
        private int expires;
        private int serverMinExpires;
        private string registerInstanceId;
        private DateTime? lastRegisterDate;
        private RegState state;
        private RegError error;
        int statusCode;
        string reasonPhrase;
        string userAgentName;
        string userAgentVersion;
        bool isRegistered;

        /// <summary>
        /// Gets or sets the default expiration time in seconds.
        /// </summary>
        public int DefaultExpirationTime { get; set; }

        /// <summary>
        /// Gets or sets the current expiration time in seconds.
        /// </summary>
        public int Expires
        {
            get { return this.expires; }
            set
            {
                expires = value;
                OnPropertyChanged("Expires");
            }
        }

        /// <summary>
        /// Gets or sets the minimum expiration time on registration.
        /// </summary>
        public int ServerMinExpires
        {
            get { return this.serverMinExpires; }
            set
            {
                this.serverMinExpires = value;
                OnPropertyChanged("ServerMinExpires");
            }
        }

        /// <summary>
        /// Gets or sets the registration instance ID.
        /// </summary>
        public string RegisterInstanceID
        {
            get { return this.registerInstanceId; }
            set
            {
                this.registerInstanceId = value;
                OnPropertyChanged("RegisterInstanceID");
            }
        }

        /// <summary>
        /// Gets the date of the last request.
        /// </summary>
        public DateTime? LastRegisterDate
        {
            get { return this.lastRegisterDate; }
            set
            {
                this.lastRegisterDate = value;
                OnPropertyChanged("LastRegisterDate");
            }
        }

        /// <summary>
        /// Gets the current state of the registration.
        /// </summary>
        public RegState State
        {
            get { return this.state; }
            set
            {
                this.state = value;
                // IsRegistered is kept derived from State: it is true only for
                // RegistrationSucceeded. It is raised before State's own notification.
                this.IsRegistered = value.IsRegistered();
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Gets the last error occured during regsitration.
        /// </summary>
        /// <remarks>Value is valid only if <see cref="State"/> is <see cref="RegState.ErrorOccurred"/>.
        /// </remarks>
        public RegError Error
        {
            get { return this.error; }
            set
            {
                this.error = value;
                OnPropertyChanged("Error");
            }
        }

        /// <summary>
        /// Gets the server returned Status code.
        /// </summary>
        public int StatusCode
        {
            get { return statusCode; }
            set
            {
                this.statusCode = value;
                OnPropertyChanged("StatusCode");
            }
        }

        /// <summary>
        /// Gets the response's description.
        /// </summary>
        public string ReasonPhrase
        {
            get { return reasonPhrase; }
            set
            {
                this.reasonPhrase = value;
                OnPropertyChanged("ReasonPhrase");
            }
        }

        /// <summary>
        /// Gets the name of used SIP application.
        /// </summary>
        public string UserAgentName
        {
            get { return this.userAgentName; }
            set
            {
                this.userAgentName = value;
                OnPropertyChanged("UserAgentName");
            }
        }

        /// <summary>
        /// Gets the version of the used SIP application.
        /// </summary>
        public string UserAgentVersion
        {
            get { return this.userAgentVersion; }
            set
            {
                this.userAgentVersion = value;
                OnPropertyChanged("UserAgentVersion");
            }
        }

        /// <summary>
        /// Gets the returned contact addresses from the socket to which they were sent.
        /// </summary>
        public IEnumerable<SIPAddress> Contacts { get; set; }

        /// <summary>
        /// Gets or sets if the registration is required.
        /// </summary>
        public bool RegistrationRequired { get; set; }

        /// <summary>
        /// Gets if the server has accepted the registration, thus the client has been succesfully activated.
        /// </summary>
        public bool IsRegistered
        {
            get { return this.isRegistered; }
            private set
            {
                this.isRegistered = value;
                OnPropertyChanged("IsRegistered");
            }
        }

        /// <summary>
        /// Gets the remaining expires time from now in seconds.
        /// </summary>
        public int RemainingExpires
        {
            get 
			{
				// Returns 0 when there has been no registration or it is not currently registered.
				if (LastRegisterDate == null)
					return 0;

				if (!IsRegistered)
					return 0;

				// Uses local time, matching UpdateExpires. For example, registered 100 s ago with
				// Expires of 3600 gives 3500; once past expiry, the result is clamped to 0.
				TimeSpan timeout = LastRegisterDate.Value.AddSeconds(Expires) - DateTime.Now;
				return MathHelper.Clamp((int)timeout.TotalSeconds, 0, Int32.MaxValue);
			}
        }

        public RegInfo()
        {
			// Each assignment here raises PropertyChanged, but no handler can be attached yet.
			this.StatusCode = 0;
			this.ReasonPhrase = String.Empty;
			this.UserAgentName = String.Empty;

			this.Contacts = new List<SIPAddress>();
			this.RegistrationRequired = true;
        }

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler first so an unsubscribe between the check and the call cannot cause a
        /// null call.
        /// </summary>
        private void OnPropertyChanged(string propetyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propetyName));
        }
    }

	/// <summary>
	/// Extension methods for updating a <see cref="RegInfo"/>.
	/// </summary>
	public static class ExRegistrationInfo
    {
        /// <summary>
        /// Assigns through the property so that IsRegistered and the notifications update too.
        /// </summary>
        public static void UpdateRegState(this RegInfo regInfo, RegState state)
        {
            regInfo.State = state;
        }

        public static void UpdateExpires(this RegInfo regInfo, int value)
        {
            // Values of zero or less are ignored, so both Expires and the registration timestamp
            // stay unchanged.
            if (value <= 0)
                return;

            regInfo.Expires = value;
            regInfo.LastRegisterDate = DateTime.Now;
        }
    }
}
