using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Ozeki.Media;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Class that handles cryptography for a SRTP session
    /// </summary>
    public class SRTPEngine
    {
        ConcurrentDictionaryEx<UInt32, SRTPCryptoContext> contextsDictionary = null;

        byte[] masterKey;
        byte[] masterSalt;

        /// <summary>
        /// Gets or sets the cryptographic algorithms used in this session
        /// </summary>
        public SRTPCryptoSuite CryptoSuite { get; set; }

        /// <summary>
        /// Gets or sets the cryptography key parameters on this session
        /// </summary>
        public MediaCryptoKeyParam KeyParam { get; set; }

        /// <summary>
        /// Gets or sets the SRTP policy of the session
        /// </summary>
        public SRTPPolicy Policy { get; set; }


        /// <summary>
        /// Creates a new SRTPEngine
        /// </summary>
        /// <param name="suite">crypto suite containing the cryptographic algorithms</param>
        /// <param name="keyParam">cryptographic key parameters like key lengths</param>
        public SRTPEngine(SRTPCryptoSuite suite, MediaCryptoKeyParam keyParam)
        {
            masterKey = new byte[suite.EncKeyLength / 8];
            Array.Copy(keyParam.Key, 0, masterKey, 0, suite.EncKeyLength / 8);
            masterSalt = new byte[suite.SaltKeyLength / 8];
            Array.Copy(keyParam.Key, suite.EncKeyLength / 8, masterSalt, 0, suite.SaltKeyLength / 8);

            //set the cryptograhic attributes using the suite information
            Policy = new SRTPPolicy(suite.EncryptionAlgorithm,
                                    suite.HashAlgoritm,
                                    suite.EncKeyLength / 8,
                                    suite.SrtpAuthKeyLength / 8,
                                    suite.SrtpAuthTagLength / 8,
                                    suite.SaltKeyLength / 8);
            contextsDictionary = new ConcurrentDictionaryEx<uint, SRTPCryptoContext>();
            CryptoSuite = suite;
            KeyParam = keyParam;
        }

        /// <summary>
        /// Transforms an RTP packet into SRTP packet
        /// </summary>
        /// <param name="rtpPacket">packet to be encoded</param>
        /// <returns>the transformed SRTP packet or null</returns>
        public RTPPacket EncodeRTPPacket(RTPPacket rtpPacket)
        {
            try
            {
                SRTPCryptoContext ctx;
                if (contextsDictionary.TryGetValue(rtpPacket.SSRCIdentifier, out ctx) == true)
                {
                    ctx.TransformPacket(rtpPacket);
                }
                else
                {
                    Int64 seq = Convert.ToInt64(rtpPacket.SequenceNumber);
                    ctx = new SRTPCryptoContext(rtpPacket.SSRCIdentifier, 0, 0, masterKey, masterSalt, Policy);
                    ctx.DeriveSrtpKeys(0);
                    contextsDictionary.TryAdd(rtpPacket.SSRCIdentifier, ctx);
                    ctx.TransformPacket(rtpPacket);
                }
                return rtpPacket;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Transforms an SRTP packet into RTP packet
        /// </summary>
        /// <param name="rtpPacket">packet to be decoded</param>
        /// <returns>the transformed RTP packet or null</returns>
        public RTPPacket DecodeRTPPacket(RTPPacket rtpPacket)
        {
            try
            {
                if (rtpPacket.Version != 2)
                {
                    return null;
                }

                SRTPCryptoContext ctx;
                bool decodeOK;

                if (contextsDictionary.TryGetValue(rtpPacket.SSRCIdentifier, out ctx) == true)
                {
                    decodeOK = ctx.ReverseTransformPacket(rtpPacket);
                }
                else
                {
                    Int64 seq = Convert.ToInt64(rtpPacket.SequenceNumber);
                    ctx = new SRTPCryptoContext(rtpPacket.SSRCIdentifier, 0, 0, masterKey, masterSalt, Policy);
                    ctx.DeriveSrtpKeys(seq);
                    contextsDictionary.TryAdd(rtpPacket.SSRCIdentifier, ctx);
                    decodeOK = ctx.ReverseTransformPacket(rtpPacket);
                }

                if (decodeOK)
                {
                    return rtpPacket;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
