/*
 * Chooses the digest authentication scheme for an answer to a server challenge. It reads two
 * parameters from the challenge: the algorithm, which picks MD5 or SHA-256, and the qop, which
 * picks auth, auth-int or no qop. Each combination maps to its own IDigestScheme class. Any
 * algorithm other than "sha-256" is treated as MD5.
 */
using System;

namespace Ozeki.VoIP
{
    public class CredentialFactory : ICredentialFactory
    {
        public IDigestScheme CreateDigestScheme(Challenge challenge)
        {
            // The algorithm is resolved first, so every later branch only has to pair it with a
            // qop variant.
            String algorithm = getAlgorithm(challenge);
            foreach (DigestElement digelement in challenge.AuthParam)
            {
                // Only the first Qop element with a non-blank value decides the scheme. If no such
                // element exists, the loop falls through to the no-qop scheme.
                if (digelement.Type == DigElementType.Qop &&
                    !String.IsNullOrEmpty(digelement.Value.Trim()))
                {
                    // The comparison uses the untrimmed value, so it must match exactly. A list
                    // such as "auth,auth-int", or a padded " auth", takes the last branch and gets
                    // plain auth.
                    if (digelement.Value == "auth")
                    {
                        return createDigestSchemeQopAuth(algorithm);
                    }
                    else if (digelement.Value == "auth-int")
                    {
                        return createDigestSchemeQopAuthInt(algorithm);
                    }
                    else
                    {
                        return createDigestSchemeQopAuth(algorithm);
                    }
                }
            }

            return createDigestSchemeWithoutQop(algorithm);
        }

        /// <summary>
        /// Returns the first Algorithm element's value, trimmed and lower-cased, so "SHA-256 "
        /// becomes "sha-256". If the element is missing or empty, it returns "md5".
        /// </summary>
        private String getAlgorithm(Challenge challenge)
        {
            foreach (DigestElement digelement in challenge.AuthParam)
            {
                if (digelement.Type == DigElementType.Algorithm)
                {
                    if (String.IsNullOrEmpty(digelement.Value))
                    {
                        return "md5";
                    }

                    return digelement.Value.Trim().ToLower();
                }
            }

            return "md5";
        }

        private IDigestScheme createDigestSchemeQopAuth(String algorithm)
        {
            // The default label is stacked on the "md5" case, so an unrecognised name such as
            // "sha-512" silently produces the MD5 variant. The same holds in the other two factory
            // methods.
            switch (algorithm)
            {
                case "sha-256":
                    return new DigestSHA256QopAuthScheme();

                default:
                case "md5":
                    return new DigestMD5QopAuthScheme();
            }
        }

        private IDigestScheme createDigestSchemeQopAuthInt(String algorithm)
        {
            switch (algorithm)
            {
                case "sha-256":
                    return new DigestSHA256QopAuthIntScheme();

                default:
                case "md5":
                    return new DigestMD5QopAuthIntScheme();
            }
        }

        private IDigestScheme createDigestSchemeWithoutQop(String algorithm)
        {
            switch (algorithm)
            {
                case "sha-256":
                    return new DigestSHA256WithoutQopScheme();

                default:
                case "md5":
                    return new DigestMD5WithoutQopScheme();
            }
        }
    }
}
