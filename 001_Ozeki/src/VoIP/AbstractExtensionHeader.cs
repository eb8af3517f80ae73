using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents an extension header of a sip message, identified by its name.
    /// </summary>
    public abstract class AbstractExtensionHeader : Header
    {
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get;
			private set;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Ozeki.VoIP.AbstractExtensionHeader"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
		protected AbstractExtensionHeader(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Sealed, so every extension header reports Extension and subclasses tell themselves apart
		/// by Name.
		/// </summary>
		public sealed override HeaderType HeaderType
		{
			get
			{
				return HeaderType.Extension;
			}
		}

		/// <summary>
		/// Compares only the name, case-sensitively, so two headers of different subclasses with
		/// the same name count as equal. Subclasses have to extend this to compare values.
		/// </summary>
		public override bool Equals(System.Object obj)
	    {
			AbstractExtensionHeader bs = obj as AbstractExtensionHeader;
	        if (bs == null)
	        {
	            return false;
	        }

			if (!Name.Equals(bs.Name))
			{
				return false;
			}
	        
	        return true;
	    }
	}
}
