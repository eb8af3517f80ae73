using System.Collections.Generic;
using System.Linq;
using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Represents "Contact" header
	/// </summary>
	public sealed class Contact : Header, IValidation, ISIPCloneable<Contact>
	{
		/// <summary>
		/// Gets a value indicating whether this Ozeki.VoIP.Contact is the wildcard (*) contact.
		/// </summary>
		/// <value><c>true</c> if the contact is *; otherwise, <c>false</c>.</value>
		public bool IsStar
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the contact parameters.
		/// </summary>
		/// <value>The contact parameters.</value>
		public IEnumerable<ContactParam> ContactParam
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new wildcard (*) instance of the <see cref="Ozeki.VoIP.Contact"/> class.
		/// </summary>
		public Contact()
		{
			// Wildcard form: ContactParam stays null, which IsValid relies on.
			IsStar = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.Contact"/> class.
		/// </summary>
		/// <param name="contact">Contact.</param>
		public Contact(string contact)
		{
			var cs = new ContactParam[1];
			var split = contact.Split('@');
			if (split.Length == 2)
			{
				cs[0] = new ContactParam(new AddrSpec(AddrSpecType.Sip, split[0], split[1], null, null), new List<GenericParam>());
			}
			else
			{
				cs[0] = new ContactParam(new AddrSpec(AddrSpecType.Sip, "", contact, null, null), new List<GenericParam>());
			}
            
			ContactParam = cs;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.Contact"/> class.
		/// </summary>
		/// <param name="contactParam">Contact parameter.</param>
		public Contact(ContactParam contactParam)
		{
			ContactParam = new ContactParam[]{contactParam};
		}

		/// <summary>
		///  Initializes a new instance of the <see cref="Ozeki.VoIP.Contact"/> class.
		/// </summary>
		/// <param name="contactParam">If null it will be a * address. Can be empty.</param>
		public Contact(IEnumerable<ContactParam> contactParam)
		{
			// null means the wildcard. An empty list is not the wildcard; it prints as "Contact:
			// ".
			if (contactParam == null)
			{
				IsStar = true;
				return;
			}

			ContactParam = contactParam;
		}

		bool IValidation.IsValid
		{
			get
			{
				// Valid when exactly one holds: wildcard or a parameter list. Both set, or
				// neither, is invalid.
				return IsStar ^ (ContactParam != null);
			}
		}

		public override HeaderType HeaderType
		{
			get
			{
				return HeaderType.Contact;
			}
		}
		
		public override string SIPStringPart()
		{
			// The wildcard check has to come first because ContactParam is null for a wildcard.
			if (IsStar)
			{
				return "Contact: *";
			}
            return "Contact: " + Util.InnerSepPrintList(ContactParam.Cast<ISIPMessagePart>(), ", ");
		}
		
		public Contact SIPClone()
		{
			// Wildcards clone through the parameterless constructor, so the copy's ContactParam
			// stays null.
			if (IsStar)
			{
				return new Contact();
			}
	        return new Contact(SIPClonableUtils.SIPCloneEnum(ContactParam));
		}
		
		public override Header Clone()
		{
			return SIPClone();
		}

		public override bool Equals(System.Object obj)
	    {
			Contact bs = obj as Contact;
	        if (bs == null)
	        {
	            return false;
	        }

			// The wildcard flag is compared before the lists; two wildcards have null lists on
			// both sides.
			if (!IsStar.Equals(bs.IsStar))
			{
				return false;
			}

			if (!EnumUtils.StructuralEquality(ContactParam, bs.ContactParam))
			{
				return false;
			}
			
	        return true;
	    }
	}
}
