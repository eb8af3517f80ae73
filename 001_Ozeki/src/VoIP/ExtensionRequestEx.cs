/*
 * Reads the subscription lifetime of a SIP request. It uses the Expires header's delta-seconds if
 * that header is present, otherwise the expires parameter of a Subscription-State header,
 * otherwise 0.
 */
using System;

namespace Ozeki.VoIP
{
    public static class ExtensionRequestEx
    {
        public static int GetSubscriptionExpires(this Request request)
        {
            bool expiresFound = false;
            int expiresValue = 0;

            //search Expires header
            var expHeader = request.GetHeader(HeaderType.Expires) as ExpiresHeader;
            // An Expires header wins even when its value is 0, and the Subscription-State header
            // is then not consulted.
            if (expHeader != null)
            {
                expiresValue = expHeader.DeltaSeconds;
                expiresFound = true;
            }

            //if Expires header not found, search Subscription-State header exp* params
            if (!expiresFound)
            {
                var subscriptionStateHeader = request.GetAbstractExtensionHeader("Subscription-State") as SubscriptionStateHeader;
                if (subscriptionStateHeader != null)
                {
                    // The first parameter named expires, in any letter case, decides. A
                    // non-integer value stops the search and 0 is returned: expires=600 gives 600,
                    // while expires=abc gives 0.
                    foreach (SubExParam param in subscriptionStateHeader.SubExpParams)
                    {
                        if (param.Name.ToLower() == "expires")
                        {
                            int value;
                            if (!Int32.TryParse(param.Value, out value))
                                break;
                            expiresValue = value;
                            break;
                        }
                    }
                }
            }

            return expiresValue;
        }
    }
}
