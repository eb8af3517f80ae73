using System.Collections.Generic;
using System.Linq;
using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Represents the "Allow" header
	/// </summary>
	public sealed class Allow : Header, ISIPCloneable<Allow>
	{
		/// <summary>
		/// Gets the method.
		/// </summary>
		/// <value>The method.</value>
		public IEnumerable<Method> Method
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.Allow"/> class.
		/// </summary>
		/// <param name="method">Method.</param>
		public Allow(IEnumerable<Method> method)
		{
			Method = method;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.Allow"/> class.
		/// </summary>
		/// <param name="methods">List of methods. Can be empty.</param>
		public Allow(IEnumerable<string> methods)
        {
            // Count() walks the sequence once and the foreach walks it again, so a lazy sequence
            // is enumerated twice and has to give the same items both times.
            Method[] methodArray = new Method[methods.Count()];
            int index = 0;
            foreach (string methodName in methods)
            {
                // Each name is parsed through Method(string), so unknown names become Extension
                // methods. A null name throws.
                methodArray[index++] = new Method(methodName);
            }
            
            // Stored as a new array, so the caller's sequence is not kept.
            Method = methodArray;
		}
		
		public override HeaderType HeaderType
		{
			get
			{
				return HeaderType.Allow;
			}
		}
		
		public override string SIPStringPart()
		{
			// A null list prints only "Allow: ".
			if (Method == null)
			{
				return "Allow: ";
			}
            // Methods are printed by token and joined with ", ".
            return "Allow: " + Util.InnerSepPrintList(Method.Cast<ISIPMessagePart>(), ", ");
		}
		
		public Allow SIPClone()
		{
			// Deep copy made element by element.
			return new Allow(SIPClonableUtils.SIPCloneEnum(Method));
		}
		
		public override Header Clone()
		{
			return SIPClone();
		}
		
		public override bool Equals(System.Object obj)
	    {
			Allow bs = obj as Allow;
	        if (bs == null)
	        {
	            return false;
	        }

			if (!EnumUtils.StructuralEquality(Method, bs.Method))
			{
				return false;
			}
			
	        return true;
	    }
	}
}
