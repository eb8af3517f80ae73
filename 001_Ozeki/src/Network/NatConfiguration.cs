/*
 * Holds the NAT traversal settings: the method, an optional STUN server, an auto-detect flag and a
 * static public address. Every constructor ends in the three-argument one, which picks a built-in
 * default STUN server when no address is given and the method is neither None nor Manual. Clone
 * copies the four settings and Equals compares them.
 */
using System;

namespace Ozeki.Network
{
    public class NatConfiguration : INatConfiguration, IEquatable<INatConfiguration>
    {
        #region Properties

        public NatTraversalMethod TraversalMethodType { get; set; }
        public NatRemoteServer StunServer { get; set; }
        public bool AutoDetect { get; set; }
        public string StaticPublicAddress { get; set; }

        /// <summary>
        /// Gets a value indicating whether Network Address Translation is used or not
        /// </summary>
        /// <value><c>true</c> if use nat; otherwise, <c>false</c>.</value>
        public bool UseNat
        {
            // Manual also counts as using NAT; only None gives false.
            get { return TraversalMethodType != NatTraversalMethod.None; }
        }

        public string StunServerAddress
        {
            get
            {
                if (StunServer == null) return null;
                return StunServer.Address;
            }
            set
            {
                // The setter always builds a new server object from the given text, even empty or
                // null text, so it does not set StunServer to null.
                StunServer = new NatRemoteServer(value);
            }
        }
        #endregion

        #region Constructors

        public NatConfiguration()
            : this(NatTraversalMethod.STUN, string.Empty, true)
        {
        }

        public NatConfiguration(NatTraversalMethod methodType)
            : this(methodType, null)
        {
        }

        public NatConfiguration(NatTraversalMethod methodType, string stunServerAddress)
            : this(methodType, stunServerAddress, false)
        {
        }

        public NatConfiguration(string staticPublicIP, bool autoDetect)
            : this(NatTraversalMethod.Manual, string.Empty, autoDetect)
        {
            StaticPublicAddress = staticPublicIP;
        }

        public NatConfiguration(NatTraversalMethod methodType, string stunServerAddress, bool autoDetect)
        {
            TraversalMethodType = methodType;
            AutoDetect = autoDetect;

            if (string.IsNullOrEmpty(stunServerAddress))
            {
                if (methodType != NatTraversalMethod.None && methodType != NatTraversalMethod.Manual)
                {
                    // If no STUN server specified, use 3CX public STUN server
                    StunServer = new NatRemoteServer("stun.3cx.com");
                }
            }
            else
            {
                StunServer = new NatRemoteServer(stunServerAddress);
            }
        }
        #endregion

        #region Methods
        public NatConfiguration Clone()
        {
            // The parameterless constructor first applies the STUN defaults, including the default
            // server; the initializer then overwrites all four properties, so the clone matches
            // this instance, even a null StunServer.
            NatConfiguration newConfig = new NatConfiguration
                                             {
                                                 AutoDetect = this.AutoDetect,
                                                 StaticPublicAddress = this.StaticPublicAddress,
                                                 StunServer = this.StunServer,
                                                 TraversalMethodType = this.TraversalMethodType
                                             };
            return newConfig;
        }

        public bool Equals(INatConfiguration other)
        {
            if (AutoDetect != other.AutoDetect) return false;
            if (StaticPublicAddress != other.StaticPublicAddress) return false;
            // Two null servers count as equal, a server on only one side makes the configurations
            // differ, and two servers are compared with their own Equals.
            if (StunServer != null)
            {
                if (other.StunServer == null) return false;
                if (!StunServer.Equals(other.StunServer)) return false;
            }
            if (StunServer == null && other.StunServer != null) return false;
            if (TraversalMethodType != other.TraversalMethodType) return false;
            return true;
        }

        public override bool Equals(object obj)
        {
            INatConfiguration toCheck = obj as INatConfiguration;
            if (toCheck == null) return false;
            return Equals(toCheck);
        }

        #endregion
    }
}
