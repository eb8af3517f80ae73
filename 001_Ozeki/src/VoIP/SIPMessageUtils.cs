using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Classification helpers for requests and responses.
    /// </summary>
    public static class SIPMessageUtils
    {
        /// <summary>
        /// Checks if the response is 1xx
        /// </summary>
        /// <param name="rsp">The response</param>
        /// <returns>True if the response is 1xx, false otherwise</returns>
        public static bool IsMessage1xx(this Response rsp)
        {
            var code = rsp.StatusLine.StatusCode;
            // Class checks rely only on the numeric range; for example 183 is 1xx and 99 is in
            // none of the classes.
            return code > 99 && code < 200;
        }

        /// <summary>
        /// Checks if the response is 2xx
        /// </summary>
        /// <param name="rsp">The response</param>
        /// <returns>True if the response is 2xx, false otherwise</returns>
        public static bool IsMessage2xx(this Response rsp)
        {
            var code = rsp.StatusLine.StatusCode;
            return code > 199 && code < 300;
        }

        /// <summary>
        /// Checks if the response is 3xx
        /// </summary>
        /// <param name="rsp">The response</param>
        /// <returns>True if the response is 3xx, false otherwise</returns>
        public static bool IsMessage3xx(this Response rsp)
        {
            var code = rsp.StatusLine.StatusCode;
            return code > 299 && code < 400;
        }

        /// <summary>
        /// Checks if the response is 4xx
        /// </summary>
        /// <param name="rsp">The response</param>
        /// <returns>True if the response is 4xx, false otherwise</returns>
        public static bool IsMessage4xx(this Response rsp)
        {
            var code = rsp.StatusLine.StatusCode;
            return code > 399 && code < 500;
        }

        /// <summary>
        /// Checks if the response is 5xx
        /// </summary>
        /// <param name="rsp">The response</param>
        /// <returns>True if the response is 5xx, false otherwise</returns>
        public static bool IsMessage5xx(this Response rsp)
        {
            var code = rsp.StatusLine.StatusCode;
            return code > 499 && code < 600;
        }

        /// <summary>
        /// Checks if the response is 6xx
        /// </summary>
        /// <param name="rsp">The response</param>
        /// <returns>True if the response is 6xx, false otherwise</returns>
        public static bool IsMessage6xx(this Response rsp)
        {
            var code = rsp.StatusLine.StatusCode;
            return code > 599 && code < 700;
        }

        /// <summary>
        /// Checks if the Request is of the specified type
        /// </summary>
        /// <param name="req">The Request</param>
        /// <param name="method">The MethodType to check</param>
        /// <returns>True if the request is of the same type, false otherwise</returns>
        public static bool IsRequest(this Request req, MethodType method)
        {
            return req.RequestLine.Method.Type == method;
        }

        /// <summary>
        /// Checks if the Request is of the specified type
        /// </summary>
        /// <param name="req">The Request</param>
        /// <param name="method">The method string to check</param>
        /// <returns>True if the request is of the same type, false otherwise</returns>
        public static bool IsRequest(this Request req, string method)
        {
            // The token is upper-cased with the current culture but the argument is not, so the
            // argument must be given in upper case.
            return req.RequestLine.Method.Token.ToUpper() == method;
        }

        /// <summary>
        /// Checks if the response is of the specified request method
        /// </summary>
        /// <param name="resp">The Response</param>
        /// <param name="method">The method string</param>
        /// <returns>True if the response is of the specified method, false otherwise</returns>
        public static bool IsResponse(this Response resp, string method)
        {
            // The argument must be in upper case, since only the token is converted.
            return resp.CSeq.Method.Token.ToUpperInvariant() == method;
        }

        /// <summary>
        /// Checks if the response is of the specified request method
        /// </summary>
        /// <param name="resp">The Response</param>
        /// <param name="method">The MethodType</param>
        /// <returns>True if the response is of the specified method, false otherwise</returns>
        public static bool IsResponse(this Response resp, MethodType method)
        {
            return resp.CSeq.Method.Type == method;
        }

        /// <summary>
        /// Checks if the msg is of the specified request type. If the msg is a response, returns false
        /// </summary>
        /// <param name="msg">The SIP message to check</param>
        /// <param name="mt">The method type</param>
        /// <returns>True if the msgi sa request and has the same method type, false otherwise</returns>
        public static bool IsRequest(this SIPMessage msg, MethodType mt)
        {
            // Responses always give false.
            Request req = msg as Request;
            if (req == null)
                return false;
            return req.IsRequest(mt);
        }

        /// <summary>
        /// A request is treated as mid-dialog only when both To and From carry a tag.
        /// </summary>
        public static bool IsMidDialogRequest(this Request req)
        {
            return req.To.TagParam != null && req.From.TagParam != null;
        }

        public static OzTuple<string, int?> GetReceived(this SIPMessage msg)
        {
            // Throws if there is no Via or the Via has no entries.
            var firstViaParam = msg.GetFirstVia().ViaParam.First();
            string received = null;
            int? rport = null;
            foreach (var via in firstViaParam.ViaParams)
            {
                if (via.ViaType == ViaParamsType.Received)
                {
                    received = via.Value;
                }
                else if (via.ViaType == ViaParamsType.Default && via.Name.Equals("rport") && via.Value != null)
                {
                    // An rport value that is not a number throws; a bare rport without a value is
                    // ignored.
                    rport = int.Parse(via.Value);
                }
            }
            // Returns null when there is no received parameter, even if rport was present.
            if (received == null)
                return null;
            return new OzTuple<string, int?>(received, rport);
        }

        public static bool ContainsLRParameter(this AddrSpec addr)
        {
            if (addr.Type == AddrSpecType.AbsoluteUri) return false;
            // Parameters are found by splitting on ';', so the first part is the address itself
            // and a lone part means no parameters.
            var split = addr.Address.Split(';');
            if (split.Length == 1) return false;
            foreach (var s in split)
            {
                // Matches "lr" with or without a value, case-sensitively.
                if (s.Equals("lr")||s.StartsWith("lr=")) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Authorization is checked first and Proxy-Authorization is used only when it gives no
        /// user name.
        /// </summary>
        public static string GetUserNameFromAuthHeader(this Request req)
        {
            string userName = GetUserNameFromWWWAuthHeaders(req);
            if (userName == null)
                userName = GetUserNameFromProxyAuthHeaders(req);
            return userName;
        }

        private static string GetUserNameFromProxyAuthHeaders(Request req)
        {
            ProxyAuthorization proxyAuthHeader = req.GetHeader<ProxyAuthorization>();
            if (proxyAuthHeader == null)
                return null;
            if (proxyAuthHeader.Credentials == null)
                return null;
            if (proxyAuthHeader.Credentials.DigResp == null)
                return null;

            return GetUserNameFromCredentials(req, proxyAuthHeader.Credentials.DigResp);
        }

        private static string GetUserNameFromWWWAuthHeaders(Request req)
        {
            Authorization authHeader = req.GetHeader<Authorization>();
            if (authHeader == null)
                return null;
            if (authHeader.Credentials == null)
                return null;
            if (authHeader.Credentials.DigResp == null)
                return null;

            return GetUserNameFromCredentials(req, authHeader.Credentials.DigResp);
        }

        private static string GetUserNameFromCredentials(Request req, IEnumerable<DigestElement> credElements)
        {
            // we only interpert the auth headers if they contain a username
            string username = null;
            // The first username element wins.
            foreach (var element in credElements)
            {
                if (element.Type == DigElementType.Username)
                {
                    username = element.Value;
                    break;
                }
            }
            if (username == null)
                return null;

            // without a From header the user name is not accepted
            var toHeader = req.GetHeader(HeaderType.From) as From;
            if (toHeader == null)
                return null;
            return username;
        }
    }
}
