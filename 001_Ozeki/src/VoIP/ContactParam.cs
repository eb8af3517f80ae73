/*
 * Represents one Contact entry, holding either a NameAddress or a bare AddrSpec together with
 * contact parameters. Each constructor fills only one of the two. The convenience properties read
 * through whichever is set, preferring NameAddress. The entry renders as the address in angle
 * brackets followed by its parameters, and it can be cloned, compared and have its username
 * unescaped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class ContactParam : IValidation, ISIPMessagePart, ISIPCloneable<ContactParam>
    {
        /// <summary>
        /// Never null after construction, because a null list passed in is replaced by an empty
        /// one.
        /// </summary>
        private List<GenericParam> _contactParams;

        public NameAddress NameAddress { get; private set; }

        public AddrSpec AddrSpec { get; private set; }

        public IEnumerable<GenericParam> ContactParams => _contactParams;

        public string DisplayName => NameAddress?.DisplayName;

        /// <summary>
        /// These read through NameAddress.AddrSpec when NameAddress is set, and otherwise through
        /// AddrSpec. With both null they throw a NullReferenceException.
        /// </summary>
        public string Username => NameAddress != null ? NameAddress.AddrSpec.Username : AddrSpec.Username;

        public string Hostname => NameAddress != null ? NameAddress.AddrSpec.Address : AddrSpec.Address;

        public AddrSpec Address => NameAddress != null ? NameAddress.AddrSpec : AddrSpec;

        public AddrSpecType AddrSpecType => NameAddress != null ? NameAddress.AddrSpec.Type : AddrSpec.Type;

        // NameAddress xor AddrSpec
        public bool IsValid => (NameAddress == null) ^ (AddrSpec == null);

        public ContactParam(NameAddress nameAddress, List<GenericParam> cps)
        {
            NameAddress = nameAddress;
            _contactParams = cps ?? new List<GenericParam>();
        }

        public ContactParam(AddrSpec addr, List<GenericParam> cps)
        {
            AddrSpec = addr;
            _contactParams = cps ?? new List<GenericParam>();
        }

        public string SIPStringPart()
        {
            var sb = new StringBuilder();

            AddrSpec addr = AddrSpec;
            if (NameAddress != null)
                addr = NameAddress.AddrSpec;
            sb.Append("<");
            sb.Append(addr.SIPStringPart());
            sb.Append(">");

            if (_contactParams != null)
                sb.Append(Util.FirstSepPrintList(_contactParams.Cast<ISIPMessagePart>(), ';'));
            return sb.ToString();
        }

        public ContactParam SIPClone()
        {
            var cps = SIPClonableUtils.SIPCloneEnum(_contactParams);
            if (NameAddress != null)
            {
                return new ContactParam(NameAddress.SIPClone(), cps);
            }
            // In the AddrSpec case the same AddrSpec object is handed to the clone, so the clone
            // and the original share it.
            return new ContactParam(AddrSpec, cps);
        }

        public override bool Equals(object obj)
        {
            var that = obj as ContactParam;
            if (that == null) return false;

            // Each address kind present here must also be present and equal on the other side.
            // Parameters are then matched by containment, with order ignored.
            if (NameAddress != null)
            {
                if (that.NameAddress == null)
                    return false;
                if (!NameAddress.Equals(that.NameAddress))
                    return false;
            }
            if (AddrSpec != null)
            {
                if (that.AddrSpec == null)
                    return false;
                if (!AddrSpec.Equals(that.AddrSpec))
                    return false;
            }

            foreach (var param in ContactParams)
            {
                if (!that.ContactParams.Contains(param)) return false;
            }

            return true;
        }

        internal void AddContactParam(GenericParam param)
        {
            _contactParams.Add(param);
        }

        internal void UnescapeUsername()
        {
            try
            {
                if (AddrSpec != null)
                    AddrSpec.UnescapeUsername();
                if (NameAddress != null && NameAddress.AddrSpec != null)
                    NameAddress.AddrSpec.UnescapeUsername();
            }
            catch
            {
                // If unescaping fails, the encoded username is left unchanged.
            }
        }
    }
}
