using System.Collections.Generic;
using System.Linq;
using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Represents "Accept-Language" header
	/// </summary>
	public sealed class AcceptLanguage : Header, ISIPCloneable<AcceptLanguage>
	{
		/// <summary>
		/// Gets the accepted languages.
		/// </summary>
		/// <value>The accepted languages.</value>
		public IEnumerable<Language> Language
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AcceptLanguage"/> class.
		/// </summary>
		/// <param name="language">Language.</param>
		public AcceptLanguage(string language)
		{
			// The single-string form wraps the value as a one-element list.
			Language = new Language[]{new Language(language)};
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.AcceptLanguage"/> class.
		/// </summary>
		/// <param name="language">Language.</param>
		public AcceptLanguage(IEnumerable<Language> language)
		{
			// The sequence is kept by reference, not copied.
			Language = language;
		}
		
		/// <summary>
		/// Initializes a new empty instance of the <see cref="Ozeki.VoIP.AcceptLanguage"/> class.
		/// </summary>
		public AcceptLanguage()
		{
			Language = new List<Language>();
		}

		public override bool Equals(System.Object other)
	    {
	        if (other == this)
	        {
	            return true;
	        }
	        if (!(other is AcceptLanguage))
	        {
	            return false;
	        }

	        // Compares the lists element by element through EnumUtils.
	        return EnumUtils.StructuralEquality(Language, ((AcceptLanguage)other).Language);
	    }
		
		public override HeaderType HeaderType
		{
			get
			{
				return HeaderType.AcceptLanguage;
			}
		}
		
		public override string SIPStringPart()
		{
		    // A null list prints only "Accept-Language: " instead of throwing.
		    if (Language == null)
		    {
		        return "Accept-Language: ";
		    }
		    
            // Entries are joined with "," and no space, unlike the ", " used by the other list
            // headers here.
            return "Accept-Language: " + Util.InnerSepPrintList(Language.Cast<ISIPMessagePart>(), ",");
		}
		
		public AcceptLanguage SIPClone()
		{
			// Clones each language element.
			return new AcceptLanguage(SIPClonableUtils.SIPCloneEnum(Language));
		}

		public override Header Clone()
		{
			return SIPClone();
		}
	}
}
