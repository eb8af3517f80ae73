/*
 * Maps each known ErrorCode to its reason phrase and exposes one shared table through Instance.
 * The static constructor builds that instance once, with the private constructor filling the
 * dictionary, and afterwards the table is only read through GetReasonPhrase.
 * ErrorCodeAttribute.SetErrorCode uses this lookup to fill in its phrase.
 */
namespace Ozeki.Network
{
    using System.Collections.Generic;

    internal sealed class ErrorCodeCollection
    {
        #region Fields
        /// <summary>
        /// Keys must be distinct: Add throws on a duplicate, which would fail type initialization
        /// and make every later use of the class throw.
        /// </summary>
        private readonly Dictionary<ErrorCode, string> _errorCodeAttributes = new Dictionary<ErrorCode, string>();
        #endregion

        #region Constructors
        private ErrorCodeCollection()
        {
            _errorCodeAttributes.Add(ErrorCode.AllocationMismatch, "Allocation Mismatch");
            _errorCodeAttributes.Add(ErrorCode.BadRequest, "Bad Request");
            _errorCodeAttributes.Add(ErrorCode.Unauthorized, "Unauthorized");
            _errorCodeAttributes.Add(ErrorCode.UnknownAttribute, "Unknown Attribute");
            _errorCodeAttributes.Add(ErrorCode.StaleCredentials, "Stale Credentials");
            _errorCodeAttributes.Add(ErrorCode.IntegrityCheckFailure, "Integrity Check Failure");
            _errorCodeAttributes.Add(ErrorCode.MissingUsername, "Missing Username");
            _errorCodeAttributes.Add(ErrorCode.UseTLS, "Use TLS");
            _errorCodeAttributes.Add(ErrorCode.ServerError, "Server Error");
            _errorCodeAttributes.Add(ErrorCode.GlobalFailure, "Global Failure");

            _errorCodeAttributes.Add(ErrorCode.TryAlternate, "Try Alternate");
            _errorCodeAttributes.Add(ErrorCode.StaleNonce, "Stale Nonce");
            _errorCodeAttributes.Add(ErrorCode.Forbidden, "Forbidden");
            _errorCodeAttributes.Add(ErrorCode.WrongCredentials, "Wrong Credentials");
            _errorCodeAttributes.Add(ErrorCode.UnsupportedTransportProtocol, "Unsupported Transport Protocol");
            _errorCodeAttributes.Add(ErrorCode.AllocationQuotaReached, "Allocation Quota Reached");
            _errorCodeAttributes.Add(ErrorCode.InsufficientCapacity, "Insufficient Capacity");
            _errorCodeAttributes.Add(ErrorCode.ConnectionAlreadyExists, "Connection Already Exists");
            _errorCodeAttributes.Add(ErrorCode.ConnectionTimeoutOrFailure, "Connection Timeout or Failure");

            _errorCodeAttributes.Add(ErrorCode.RoleConflict, "Role Conflict");
        }
        #endregion

        #region Properties
        internal static ErrorCodeCollection Instance
        {
            get { return _instance; }
        }
        #endregion

        #region Methods
        public string GetReasonPhrase(ErrorCode errorCode)
        {
            // The indexer throws KeyNotFoundException for a code with no entry, so only codes
            // added in the constructor return a phrase.
            return _errorCodeAttributes[errorCode];
        }
        #endregion

        private static readonly ErrorCodeCollection _instance;

        /// <summary>
        /// The runtime runs a static constructor once before first use, so there is a single
        /// instance even with concurrent callers.
        /// </summary>
        static ErrorCodeCollection()
        {
            _instance = new ErrorCodeCollection();
        }
    }
}
