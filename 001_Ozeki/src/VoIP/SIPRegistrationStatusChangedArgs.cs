using System;


namespace Ozeki.VoIP
{
	/// <summary>
	/// Event argument for registration state changes of a phone line.
	/// </summary>
	public class RegistrationStateChangedArgs : EventArgs
    {
		/// <summary>
		/// Gets the response's status code if available.
		/// </summary>
		public int StatusCode { get; internal set; }

		/// <summary>
		/// Gets the response's description if available.
		/// </summary>
		public string ReasonPhrase { get; internal set; }

		/// <summary>
		/// Gets the state in which was active before the event rasied.
		/// </summary>
		public RegState PrevState { get; internal set; }

		/// <summary>
		/// Gets the new state which was set to.
		/// </summary>
		public RegState State { get; internal set; }

		/// <summary>
		/// Gets the occurred error if the operation failed and the state is <see cref="RegState.ErrorOccurred"/>.
		/// </summary>
		public RegError Error { get; internal set; }

        /// <summary>
        /// All fields are left at their defaults for the Set extensions below to fill.
        /// </summary>
        public RegistrationStateChangedArgs()
        {
        }

        /// <summary>
        /// A status code of 0 and a null reason mean the response gave none.
        /// </summary>
        public RegistrationStateChangedArgs(RegState prevState, RegState state, int statusCode = 0, string reason = null, RegError error = RegError.NoError)
        {
            this.PrevState = prevState;
            this.State = state;
            this.StatusCode = statusCode;
            this.ReasonPhrase = reason;
            this.Error = error;
        }
    }

	/// <summary>
	/// External utilities for <see cref="RegistrationStateChangedArgs"/>.
	/// </summary>
	public static class ExRegistrationStateChangedArgs
    {
        public static void SetStatusCode(this RegistrationStateChangedArgs args, int statusCode)
        {
            args.StatusCode = statusCode;
        }

        public static void SetReasonPhrase(this RegistrationStateChangedArgs args, string value)
        {
            args.ReasonPhrase = value;
        }

        public static void SetPrevState(this RegistrationStateChangedArgs args, RegState value)
        {
            args.PrevState = value;
        }

        public static void SetState(this RegistrationStateChangedArgs args, RegState value)
        {
            args.State = value;
        }

        public static void SetError(this RegistrationStateChangedArgs args, RegError value)
        {
            args.Error = value;
        }
    }

    /// <summary>
    /// Only RegistrationSucceeded counts as registered; every other state, including errors, does
    /// not.
    /// </summary>
    public static class RegStateEx
    {
        /// <summary>
        /// RegInfo.State relies on this to keep IsRegistered in step.
        /// </summary>
        public static bool IsRegistered(this RegState state) { return state == RegState.RegistrationSucceeded; }
    }
}
